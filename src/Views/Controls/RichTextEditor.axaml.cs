using System;
using System.Text.Json;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Threading;

namespace RenraTor.Desktop.Views.Controls
{
    /// <summary>
    /// Rich text editor host. Loads a bundled HTML page running the Quill
    /// editor inside an embedded WebView and keeps its content in sync with
    /// the two-way bindable HtmlText property.
    /// </summary>
    public partial class RichTextEditor : UserControl
    {
        public static readonly StyledProperty<string> HtmlTextProperty =
            AvaloniaProperty.Register<RichTextEditor, string>(nameof(HtmlText), defaultBindingMode: BindingMode.TwoWay);

        public string HtmlText
        {
            get => GetValue(HtmlTextProperty);
            set => SetValue(HtmlTextProperty, value);
        }

        private string _hostHtml;
        private bool _quillReady;
        private bool _hostContentSet;
        private bool _suppressPropertyPush;

        public RichTextEditor()
        {
            try
            {
                InitializeComponent();
                if (Web != null)
                {
                    Web.WebViewCreated += OnWebViewCreated;
                    Web.NavigationCompleted += OnNavigationCompleted;
                    Web.WebMessageReceived += OnWebMessageReceived;
                }
            }
            catch (System.Exception ex) { ErrorReporter.Capture("RichTextEditor.ctor", ex); }

            // Belt and braces: set HtmlContent again when attached to the
            // visual tree, in case the WebView was created before our handler
            // could be wired up.
            AttachedToVisualTree += (_, _) =>
            {
                // EnsureHostContent returns early once content is set, so this call and the one in
                // OnWebViewCreated assign HtmlContent at most once.
                try { EnsureHostContent(); }
                catch (System.Exception ex) { ErrorReporter.Capture("RichTextEditor.AttachedToVisualTree", ex); }

                // One-shot diagnostic: 12 s after attach, if Quill is still
                // not ready, surface a clear error.
                _ = Task.Run(async () =>
                {
                    await Task.Delay(TimeSpan.FromSeconds(12)).ConfigureAwait(false);
                    // Each attach starts its own timer; it only reports and never retries loading.
                    if (!_quillReady)
                    {
                        ErrorReporter.Capture(
                            "RichTextEditor.NotReadyAfter12s",
                            new System.InvalidOperationException(
                                $"hostContentSet={_hostContentSet}, hostHtmlLen={_hostHtml?.Length ?? 0}, " +
                                $"Quill never reported __ready__. Either the bundled host HTML asset didn't " +
                                $"load via AssetLoader (single-file extraction issue), or Quill failed to " +
                                $"fetch from cdn.quilljs.com inside WebView2 (network/firewall)."));
                    }
                });
            };
        }

        protected override void OnPropertyChanged(AvaloniaPropertyChangedEventArgs change)
        {
            base.OnPropertyChanged(change);

            // Changes before Quill is ready are not pushed here; the __ready__ handler pushes
            // whatever HtmlText holds at that point.
            if (change.Property == HtmlTextProperty && _quillReady && !_suppressPropertyPush)
                _ = PushHtmlToQuillAsync(change.GetNewValue<string>());
        }

        /// <summary>
        /// Loads the bundled editor host HTML (Assets/RichTextEditor.html)
        /// into the embedded WebView.
        /// Idempotent: only sets HtmlContent on first call.
        /// </summary>
        private void EnsureHostContent()
        {
            if (_hostContentSet || Web == null) return;

            if (_hostHtml == null)
            {
                try
                {
                    using var stream = Avalonia.Platform.AssetLoader.Open(
                        new Uri("avares://RenraTor.Desktop/Assets/RichTextEditor.html"));
                    using var reader = new System.IO.StreamReader(stream);
                    _hostHtml = reader.ReadToEnd();
                }
                catch (System.Exception ex)
                {
                    ErrorReporter.Capture("RichTextEditor.LoadAsset", ex);
                    // _hostContentSet stays false and _hostHtml stays null, so the next attach or
                    // WebViewCreated retries the asset load.
                    return;
                }
            }

            Web.HtmlContent = _hostHtml;
            _hostContentSet = true;
        }

        private void OnWebViewCreated(object sender, WebViewCore.Events.WebViewCreatedEventArgs e)
        {
            // Make sure host content is in place.
            if (!_hostContentSet) EnsureHostContent();
        }

        private void OnNavigationCompleted(object sender, WebViewCore.Events.WebViewUrlLoadedEventArg e)
        {
            // The host page calls back via __ready__ once Quill is constructed,
            // so the initial HTML is pushed from there instead of here.
        }

        private async Task PushHtmlToQuillAsync(string html)
        {
            if (Web == null || !_quillReady) return;

            // JSON encoding turns the text into a valid JavaScript string literal with quotes and
            // newlines escaped, and null is sent as an empty string.
            var encoded = JsonSerializer.Serialize(html ?? string.Empty);
            try
            {
                // The existence check makes this a no-op if the page has not defined
                // setEditorHtml.
                await Web.ExecuteScriptAsync($"window.setEditorHtml && window.setEditorHtml({encoded})");
            }
            catch
            {
                // WebView2 not ready (e.g. design-time) — ignore.
            }
        }

        private void OnWebMessageReceived(object sender, WebViewCore.Events.WebViewMessageReceivedEventArgs e)
        {
            // A null message becomes empty, matches neither sentinel, and so clears HtmlText to an
            // empty string.
            var msg = e.Message ?? string.Empty;
            // Only two messages are sentinels; any other message is taken as the editor's current
            // HTML.
            if (msg == "__ready__")
            {
                // Set before posting, so any change that arrives afterwards is pushed directly
                // from OnPropertyChanged.
                _quillReady = true;
                // Initial content push + WebView2-compositor refresh +
                // spinner removal, all on the UI thread.
                Dispatcher.UIThread.Post(async () =>
                {
                    await PushHtmlToQuillAsync(HtmlText);

                    if (Web != null)
                    {
                        // Force a tiny opacity flip (0.999 → 1) so the
                        // composited WebView texture repaints.
                        Web.Opacity = 0.999;
                        // 16 ms is roughly one frame at 60 Hz, which gives the compositor a chance
                        // to redraw at 0.999 before it returns to 1.
                        await Task.Delay(16);
                        Web.Opacity = 1.0;
                        Web.InvalidateVisual();
                    }

                    // Hide the loading spinner now that the editor is usable.
                    if (LoadingOverlay != null) LoadingOverlay.IsVisible = false;
                });
                // Returns so the sentinel is not written into HtmlText as content.
                return;
            }

            if (msg == "__quill_missing__")
            {
                // Quill could not be loaded; surface a non-fatal error capture.
                ErrorReporter.Capture(
                    "RichTextEditor.QuillMissing",
                    new System.InvalidOperationException(
                        "Quill failed to load from cdn.quilljs.com. The editor needs internet " +
                        "access on first dialog open. Check the desktop's network connection."));
                return;
            }

            // Editor content changed inside Quill — surface it on HtmlText so
            // the view-model two-way binding picks it up. The suppress flag
            // prevents OnPropertyChanged from echoing the change straight back
            // to Quill, which would trigger another change and loop.
            _suppressPropertyPush = true;
            try
            {
                // SetCurrentValue changes the value without replacing the binding, so the two-way
                // binding stays attached and carries the edit back to the view model.
                SetCurrentValue(HtmlTextProperty, msg);
            }
            finally
            {
                // Cleared in finally so that an exception from SetCurrentValue cannot leave later
                // property changes permanently unpushed.
                _suppressPropertyPush = false;
            }
        }
    }
}
