/*
 * Code-behind for a view that gives its view model three platform services: a single-file picker
 * and two clipboard writers. When the data context becomes an AiStudioPageViewModel, the handler
 * assigns the view's private methods to the model's delegate properties, so the model can call
 * them without touching Avalonia types. Each service first resolves the hosting TopLevel and
 * returns early, or returns null, when there is none or it has no clipboard. The HTML writer wraps
 * the fragment in a CF_HTML payload and adds a plain-text fallback.
 */
using Avalonia.Controls;
using RenraTor.Desktop.ViewModels.Pages;
using Avalonia.Platform.Storage;
using Avalonia.Input;
using System;
using System.Globalization;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Avalonia.Input.Platform;

namespace RenraTor.Desktop.Views.Pages;

public partial class AiStudioPageView : UserControl
{
    public AiStudioPageView()
    {
        InitializeComponent();
        // Reacting to every data-context change means a replacement view model also receives the
        // delegates, not only the first one.
        DataContextChanged += OnDataContextChanged;
    }

    private void OnDataContextChanged(object? sender, EventArgs e)
    {
        if (DataContext is AiStudioPageViewModel vm)
        {
            vm.PickFileAsync = PickKnowledgeFileAsync;
            vm.SetClipboardTextAsync = SetClipboardTextAsync;
            vm.SetClipboardHtmlAsync = SetClipboardHtmlAsync;
        }
    }

    private async Task SetClipboardTextAsync(string text)
    {
        var top = TopLevel.GetTopLevel(this);
        if (top?.Clipboard == null) return;
        await top.Clipboard.SetTextAsync(text).ConfigureAwait(true);
    }

    private async Task SetClipboardHtmlAsync(string html, string plainText)
    {
        var top = TopLevel.GetTopLevel(this);
        if (top?.Clipboard == null) return;
        var data = new DataObject();
        // The fragment is passed as raw bytes so that the offsets in its header, counted as UTF-8
        // bytes, match the stored data exactly.
        data.Set("HTML Format", BuildCfHtmlBytes(html));
        data.Set(DataFormats.Text, plainText ?? string.Empty);
        await top.Clipboard.SetDataObjectAsync(data).ConfigureAwait(true);
    }

    /// <summary>Builds Windows CF_HTML clipboard bytes wrapping the given HTML fragment.</summary>
    private static byte[] BuildCfHtmlBytes(string fragmentHtml)
    {
        const string preStart = "<!DOCTYPE html>\r\n<html>\r\n<head><meta charset=\"utf-8\"></head>\r\n<body>\r\n<!--StartFragment-->";
        const string preEnd = "<!--EndFragment-->\r\n</body>\r\n</html>";
        int preStartLen = Encoding.UTF8.GetByteCount(preStart);
        int fragLen = Encoding.UTF8.GetByteCount(fragmentHtml ?? string.Empty);
        int preEndLen = Encoding.UTF8.GetByteCount(preEnd);
        // This zero-filled header is built only to measure its length; D10 pads every offset to
        // ten digits, so the real header has the same byte length whatever the offsets are.
        string header0 = string.Format(CultureInfo.InvariantCulture,
            "Version:0.9\r\nStartHTML:{0:D10}\r\nEndHTML:{1:D10}\r\nStartFragment:{2:D10}\r\nEndFragment:{3:D10}\r\n",
            0, 0, 0, 0);
        int headerLen = Encoding.UTF8.GetByteCount(header0);
        int startHtml = headerLen;
        // Offsets count bytes from the start of the whole payload; for example, the header is 105
        // bytes and the prefix 90, so StartFragment is 195, a 10-byte fragment ends at 205, and
        // the 36-byte suffix puts EndHTML at 241.
        int startFragment = headerLen + preStartLen;
        int endFragment = startFragment + fragLen;
        int endHtml = endFragment + preEndLen;
        string header = string.Format(CultureInfo.InvariantCulture,
            "Version:0.9\r\nStartHTML:{0:D10}\r\nEndHTML:{1:D10}\r\nStartFragment:{2:D10}\r\nEndFragment:{3:D10}\r\n",
            startHtml, endHtml, startFragment, endFragment);
        byte[] headerBytes = Encoding.UTF8.GetBytes(header);
        byte[] preStartBytes = Encoding.UTF8.GetBytes(preStart);
        byte[] fragBytes = Encoding.UTF8.GetBytes(fragmentHtml ?? string.Empty);
        byte[] preEndBytes = Encoding.UTF8.GetBytes(preEnd);
        // The parts are copied in the same order the offsets above assume: header, prefix,
        // fragment, suffix.
        var all = new byte[headerBytes.Length + preStartBytes.Length + fragBytes.Length + preEndBytes.Length];
        int o = 0;
        Buffer.BlockCopy(headerBytes, 0, all, o, headerBytes.Length);
        o += headerBytes.Length;
        Buffer.BlockCopy(preStartBytes, 0, all, o, preStartBytes.Length);
        o += preStartBytes.Length;
        Buffer.BlockCopy(fragBytes, 0, all, o, fragBytes.Length);
        o += fragBytes.Length;
        Buffer.BlockCopy(preEndBytes, 0, all, o, preEndBytes.Length);
        return all;
    }

    private async Task<string?> PickKnowledgeFileAsync(CancellationToken ct)
    {
        var top = TopLevel.GetTopLevel(this);
        if (top == null) return null;
        var sp = top.StorageProvider;
        var files = await sp.OpenFilePickerAsync(new FilePickerOpenOptions
        {
            Title = "Upload to knowledge library",
            AllowMultiple = false,
            FileTypeFilter = new[]
            {
                new FilePickerFileType("Documents") { Patterns = new[] { "*.pdf", "*.doc", "*.docx", "*.xls", "*.xlsx", "*.csv", "*.txt", "*.md" } },
                new FilePickerFileType("Images") { Patterns = new[] { "*.png", "*.jpg", "*.jpeg" } },
                FilePickerFileTypes.All
            }
        }).ConfigureAwait(true);
        // An empty result gives null, and TryGetLocalPath can also return null for an item that
        // has no local file-system path.
        return files.Count > 0 ? files[0].TryGetLocalPath() : null;
    }
}
