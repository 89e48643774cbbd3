// Stand-in for the embedded browser (WebView) library: the event argument types the RichTextEditor handles.
using System;

namespace WebViewCore.Events
{
    /// <summary>Raised once the browser core exists (here: when the control is first attached).</summary>
    public class WebViewCreatedEventArgs : EventArgs
    {
    }

    /// <summary>Raised when a page (set through <c>HtmlContent</c>) has finished loading.</summary>
    public class WebViewUrlLoadedEventArg : EventArgs
    {
    }

    /// <summary>A message the page posted to the host.</summary>
    public class WebViewMessageReceivedEventArgs : EventArgs
    {
        public WebViewMessageReceivedEventArgs(string? message) => Message = message;

        public string? Message { get; }
    }
}
