/*
 * Code-behind for the notifications page. It follows DataContext changes so that only the current
 * view model's OpenTaskRequested event is handled, and it answers each request by opening the task
 * editor as a modal dialog over the hosting window.
 */
using Avalonia.Controls;
using Microsoft.Extensions.DependencyInjection;
using RenraTor.Desktop.Models.Portal;
using RenraTor.Desktop.ViewModels;
using RenraTor.Desktop.ViewModels.Pages;

namespace RenraTor.Desktop.Views.Pages;

public partial class NotificationsPageView : UserControl
{
    private NotificationsPageViewModel? _wired;

    public NotificationsPageView()
    {
        InitializeComponent();
        DataContextChanged += (_, _) => WireUp();
    }

    private void WireUp()
    {
        // Detach from the previous view model first; otherwise that view model would keep firing
        // this handler after being replaced.
        if (_wired is not null) _wired.OpenTaskRequested -= OnOpenTaskRequested;
        _wired = DataContext as NotificationsPageViewModel;
        if (_wired is not null) _wired.OpenTaskRequested += OnOpenTaskRequested;
    }

    /// <summary>View task: the task editor on the notification's task.</summary>
    private async void OnOpenTaskRequested(object? sender, PortalTask task)
    {
        try
        {
            if (App.Services is null || TopLevel.GetTopLevel(this) is not Window owner) return;
            var editor = new EditTaskWindow(App.Services.GetRequiredService<EditTaskViewModel>(), task, task.IsTicket);
            // The editor's result is not used here; any exception is reported instead of escaping
            // the async void handler.
            await editor.ShowDialog<PortalTask?>(owner);
        }
        catch (Exception ex) { ErrorReporter.Capture("Notifications.OpenTask", ex); }
    }
}
