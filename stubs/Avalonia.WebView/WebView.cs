// Stand-in for the embedded browser (WebView) library: no renderer, the page's editable content is a plain TextBox holding the HTML source.
using System;
using System.Text.Json;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.Threading;
using WebViewCore.Events;

namespace AvaloniaWebView
{
    /// <summary>
    /// Plain stand-in for the embedded browser. Loading a page through <see cref="HtmlContent"/>
    /// yields an empty editable body and the page's "__ready__" message; the script
    /// <c>window.setEditorHtml("json string")</c> sets the body; every user edit is posted back
    /// as a web message carrying the body's current HTML. Other scripts are ignored.
    /// </summary>
    public class WebView : Border
    {
        private const string SetHtmlCall = "window.setEditorHtml(";

        private readonly TextBox _body;
        private string? _htmlContent;
        private string _current = string.Empty;   // body text both sides agree on
        private bool _created;
        private bool _loadPending;
        private bool _loaded;

        public WebView()
        {
            _body = new TextBox
            {
                AcceptsReturn = true,
                AcceptsTab = true,
                TextWrapping = TextWrapping.Wrap,
                BorderThickness = new Thickness(0),
                Background = Brushes.Transparent,
                IsEnabled = false,                // nothing to edit until a page is loaded
                Text = string.Empty,
            };
            _body.TextChanged += (_, _) => OnBodyEdited();
            Child = _body;
        }

        // Action<object, T> rather than EventHandler<T>: handlers written as (object sender, T e)
        // attach without a nullability warning (EventHandler's sender is object?).
        public event Action<object, WebViewCreatedEventArgs>? WebViewCreated;
        public event Action<object, WebViewUrlLoadedEventArg>? NavigationCompleted;
        public event Action<object, WebViewMessageReceivedEventArgs>? WebMessageReceived;

        /// <summary>The page to load. Each assignment loads it anew (empty body, then "__ready__").</summary>
        public string? HtmlContent
        {
            get => _htmlContent;
            set
            {
                _htmlContent = value;
                _loadPending = true;
                _loaded = false;
                _body.IsEnabled = false;
                TryLoad();
            }
        }

        /// <summary>Runs a script: only <c>window.setEditorHtml(&lt;json string&gt;)</c> does anything. Returns null.</summary>
        public Task<string?> ExecuteScriptAsync(string script)
        {
            var html = ParseSetEditorHtml(script);
            if (html == null) return Task.FromResult<string?>(null);

            if (Dispatcher.UIThread.CheckAccess())
            {
                SetBody(html);
                return Task.FromResult<string?>(null);
            }
            return Dispatcher.UIThread.InvokeAsync(() => { SetBody(html); return (string?)null; }).GetTask();
        }

        protected override void OnAttachedToVisualTree(VisualTreeAttachmentEventArgs e)
        {
            base.OnAttachedToVisualTree(e);
            if (_created) return;
            // Like a real core, creation completes asynchronously after attach.
            Dispatcher.UIThread.Post(() =>
            {
                if (_created) return;
                _created = true;
                WebViewCreated?.Invoke(this, new WebViewCreatedEventArgs());
                TryLoad();
            });
        }

        private void TryLoad()
        {
            if (!_created || !_loadPending || string.IsNullOrEmpty(_htmlContent)) return;
            _loadPending = false;
            SetBodyText(string.Empty);
            Dispatcher.UIThread.Post(() =>
            {
                if (_loadPending) return;   // a newer page replaced this one
                _loaded = true;
                _body.IsEnabled = true;
                NavigationCompleted?.Invoke(this, new WebViewUrlLoadedEventArg());
                WebMessageReceived?.Invoke(this, new WebViewMessageReceivedEventArgs("__ready__"));
            });
        }

        private void SetBody(string html)
        {
            // Without a loaded page, window.setEditorHtml does not exist.
            if (_loaded) SetBodyText(html);
        }

        private void SetBodyText(string text)
        {
            _current = text;
            _body.Text = text;
        }

        private void OnBodyEdited()
        {
            var text = _body.Text ?? string.Empty;
            if (!_loaded || text == _current) return;   // programmatic set, not a user edit
            _current = text;
            WebMessageReceived?.Invoke(this, new WebViewMessageReceivedEventArgs(text));
        }

        /// <summary>The string argument of the last <c>window.setEditorHtml(...)</c> call in the script, or null.</summary>
        private static string? ParseSetEditorHtml(string? script)
        {
            if (string.IsNullOrEmpty(script)) return null;
            var start = script.LastIndexOf(SetHtmlCall, StringComparison.Ordinal);
            var end = script.LastIndexOf(')');
            if (start < 0 || end < start + SetHtmlCall.Length) return null;
            var arg = script.Substring(start + SetHtmlCall.Length, end - start - SetHtmlCall.Length).Trim();
            try
            {
                return JsonSerializer.Deserialize<string>(arg);
            }
            catch (JsonException)
            {
                return null;
            }
        }
    }
}
