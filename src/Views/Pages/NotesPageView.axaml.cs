/*
 * Gives a NotesPageViewModel delegates that open confirmation, text-prompt and note-history
 * dialogs, using the window that hosts this control as owner.
 */
using System;
using Avalonia.Controls;
using RenraTor.Desktop.ViewModels.Pages;

namespace RenraTor.Desktop.Views.Pages;

public partial class NotesPageView : UserControl
{
    public NotesPageView()
    {
        InitializeComponent();
        // The delegates are set when the data context changes, so a view model assigned after
        // construction still gets them.
        DataContextChanged += OnDataContextChanged;
    }

    private void OnDataContextChanged(object? sender, EventArgs e)
    {
        if (DataContext is NotesPageViewModel vm)
        {
            vm.ShowHistoryDialogAsync = ShowHistoryDialogAsync;
            vm.ConfirmAsync = ConfirmAsync;
            vm.PromptTextAsync = PromptTextAsync;
        }
    }

    private async System.Threading.Tasks.Task<bool> ConfirmAsync(string title, string message, string confirmText)
    {
        // With no hosting window, no dialog is shown and the request counts as declined.
        if (TopLevel.GetTopLevel(this) is not Window window) return false;
        // A confirm label containing "Delete", in any casing, marks the dialog destructive.
        return await PromptDialog.ConfirmAsync(window, title, message, confirmText,
            destructive: confirmText.Contains("Delete", StringComparison.OrdinalIgnoreCase));
    }

    private async System.Threading.Tasks.Task<string?> PromptTextAsync(string title, string message, string initialValue)
        => TopLevel.GetTopLevel(this) is Window window
            ? await PromptDialog.PromptAsync(window, title, message, initialValue, "Save")
            : null;

    private async System.Threading.Tasks.Task<RenraTor.Desktop.Models.Portal.PortalNoteRevision?> ShowHistoryDialogAsync(
        NoteHistoryViewModel historyVm)
    {
        var dlg = new NoteHistoryWindow { DataContext = historyVm };
        if (TopLevel.GetTopLevel(this) is Window window)
            return await dlg.ShowDialog<RenraTor.Desktop.Models.Portal.PortalNoteRevision?>(window);
        // With no owning window, the history window opens non-modally and null is returned at
        // once, so no revision is chosen.
        dlg.Show();
        return null;
    }
}
