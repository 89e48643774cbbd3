/*
 * Gives the logs page's view model a callback that asks the user where to save an Excel workbook
 * and returns a writable stream for that file. The callback is attached whenever the data context
 * becomes a LogsPageViewModel, and it returns null when there is no top-level window or the user
 * cancels the picker.
 */
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Platform.Storage;
using RenraTor.Desktop.ViewModels.Pages;

namespace RenraTor.Desktop.Views.Pages;

public partial class LogsPageView : UserControl
{
    public LogsPageView()
    {
        InitializeComponent();
        // Hooking DataContextChanged means a view model assigned after construction, or replaced
        // later, still receives the callback.
        DataContextChanged += (_, _) =>
        {
            if (DataContext is LogsPageViewModel vm)
                vm.PickSaveStreamAsync = PickSaveStreamAsync;
        };
    }

    private async Task<Stream?> PickSaveStreamAsync(string suggestedName, CancellationToken ct)
    {
        var topLevel = TopLevel.GetTopLevel(this);
        if (topLevel is null) return null;
        var file = await topLevel.StorageProvider.SaveFilePickerAsync(new FilePickerSaveOptions
        {
            Title = "Export to Excel",
            SuggestedFileName = suggestedName,
            DefaultExtension = "xlsx",
            FileTypeChoices = new[] { ExcelWorkbook },
            ShowOverwritePrompt = true
        });
        // A null file means the dialog was dismissed; otherwise the chosen file is opened for
        // writing.
        return file is null ? null : await file.OpenWriteAsync();
    }

    /// <summary>
    /// The pattern, MIME type and Apple type identifier all describe .xlsx, so the picker can
    /// filter by it on each platform.
    /// </summary>
    private static readonly FilePickerFileType ExcelWorkbook = new("Excel Workbook")
    {
        Patterns = new[] { "*.xlsx" },
        MimeTypes = new[] { "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet" },
        AppleUniformTypeIdentifiers = new[] { "org.openxmlformats.spreadsheetml.sheet" }
    };
}
