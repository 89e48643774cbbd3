/*
 * Code-behind for the tasks page that turns its view model's EditRequested and NewRequested events
 * into modal dialogs over the hosting window. WireUp moves both subscriptions to whatever view
 * model the DataContext becomes. After a dialog saves or deletes, the handler applies the change
 * to that view model directly and then awaits its RefreshAfterWriteAsync.
 */
using Avalonia.Controls;
using Microsoft.Extensions.DependencyInjection;
using RenraTor.Desktop.Models.Portal;
using RenraTor.Desktop.ViewModels;
using RenraTor.Desktop.ViewModels.Pages;

namespace RenraTor.Desktop.Views.Pages;

public partial class TasksPageView : UserControl
{
    private TasksPageViewModel? _wired;

    public TasksPageView()
    {
        InitializeComponent();
        DataContextChanged += (_, _) => WireUp();
    }

    private void WireUp()
    {
        // Both events are detached from the old view model so a replaced view model no longer
        // drives this page.
        if (_wired is not null)
        {
            _wired.EditRequested -= OnEditRequested;
            _wired.NewRequested -= OnNewRequested;
        }
        _wired = DataContext as TasksPageViewModel;
        if (_wired is not null)
        {
            _wired.EditRequested += OnEditRequested;
            _wired.NewRequested += OnNewRequested;
        }
    }

    private async void OnEditRequested(object? sender, PortalTask task)
    {
        try
        {
            // The sender is used as the view model to update. The request is dropped silently if
            // there are no services, the page is not inside a Window, or the sender is another
            // type.
            if (App.Services is null || TopLevel.GetTopLevel(this) is not Window owner || sender is not TasksPageViewModel vm) return;
            var editor = new EditTaskWindow(App.Services.GetRequiredService<EditTaskViewModel>(), task, task.IsTicket);
            var updated = await editor.ShowDialog<PortalTask?>(owner);
            // Deletion is checked before the returned task. A dialog closed with neither a delete
            // nor a task returns early, so nothing is refreshed.
            if (editor.WasDeleted) vm.ApplyDelete(task.TaskId);
            else if (updated is not null) vm.ApplyUpdate(updated);
            else return;
            await vm.RefreshAfterWriteAsync();
        }
        catch (Exception ex) { ErrorReporter.Capture("Tasks.OpenEditTask", ex); }
    }

    private async void OnNewRequested(object? sender, EventArgs e)
    {
        try
        {
            if (App.Services is null || TopLevel.GetTopLevel(this) is not Window owner || sender is not TasksPageViewModel vm) return;
            // With isTicket false, this path creates an ordinary task, not a ticket; a null result
            // means the dialog was closed without creating one.
            var created = await NewTaskWindow.ShowAsync(owner, App.Services, isTicket: false);
            if (created is null) return;
            vm.ApplyUpdate(created);
            await vm.RefreshAfterWriteAsync();
        }
        catch (Exception ex) { ErrorReporter.Capture("Tasks.NewTask", ex); }
    }
}
