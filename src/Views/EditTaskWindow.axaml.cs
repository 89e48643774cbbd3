/*
 * Hosts the task editing view model in a window and gives it callbacks for confirm prompts,
 * picking a file to attach and choosing where to save a file. The constructor sets these
 * callbacks, loads the source task, and then closes the window when the view model raises Saved,
 * Deleted or Cancelled. Closing the window detaches the view model.
 */
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Platform.Storage;
using RenraTor.Desktop.Models.Portal;
using RenraTor.Desktop.ViewModels;

namespace RenraTor.Desktop.Views;

public partial class EditTaskWindow : Window
{
    /// <summary>
    /// Holds the updated task from the Saved event, which is also the value passed to Close.
    /// </summary>
    private PortalTask? _result;

    /// <summary>
    /// Both delete and cancel close with null, so callers read this flag to tell them apart.
    /// </summary>
    public bool WasDeleted { get; private set; }

    public EditTaskWindow()
    {
        InitializeComponent();
    }

    public EditTaskWindow(EditTaskViewModel vm, PortalTask source, bool isTicket) : this()
    {
        DataContext = vm;
        vm.ConfirmAsync    = (title, message) => TaskConfirmDialog.AskAsync(this, title, message);
        vm.PickUploadFileAsync = PickUploadFileAsync;
        vm.PickSaveStreamAsync = PickSaveStreamAsync;
        vm.Load(source, isTicket);
        vm.Saved     += (_, updated) => { _result = updated;   Close(_result); };
        vm.Deleted   += (_, _)       => { WasDeleted = true;   Close(null); };
        vm.Cancelled += (_, _)       =>                        Close(null);
        Closed       += (_, _)       =>                        vm.Detach();
    }

    // ── File attach picker ───────────────────────────────────────────────────

    private async Task<string?> PickUploadFileAsync(CancellationToken ct)
    {
        var results = await StorageProvider.OpenFilePickerAsync(new FilePickerOpenOptions
        {
            Title         = "Attach a file to this task",
            AllowMultiple = false,
            FileTypeFilter = [FilePickerFileTypes.All]
        }).ConfigureAwait(true);

        // Returns null when the picker is dismissed or the chosen file has no local path.
        return results.Count > 0 ? results[0].TryGetLocalPath() : null;
    }

    // ── Save-file picker returns the destination stream ──────────────────────

    private async Task<Stream?> PickSaveStreamAsync(string suggestedName, CancellationToken ct)
    {
        var ext = Path.GetExtension(suggestedName);
        var file = await StorageProvider.SaveFilePickerAsync(new FilePickerSaveOptions
        {
            Title               = "Save file",
            SuggestedFileName   = suggestedName,
            DefaultExtension    = string.IsNullOrEmpty(ext) ? null : ext.TrimStart('.'),
            ShowOverwritePrompt = true,
        }).ConfigureAwait(true);

        if (file is null)
            return null;

        // The stream is returned open and this window never disposes it, so the caller must.
        var stream = await file.OpenWriteAsync().ConfigureAwait(true);
        if (stream.CanSeek)
            stream.SetLength(0); // overwrite any prior content
        return stream;
    }
}
