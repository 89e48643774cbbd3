/*
 * Code-behind for a dashboard page that listens for edit requests from its view model and opens a
 * modal task editor for each one. When the editor returns a task, the task is handed back to the
 * view model that raised the request.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Microsoft.Extensions.DependencyInjection;
using RenraTor.Desktop.Models.Portal;
using RenraTor.Desktop.ViewModels;
using RenraTor.Desktop.ViewModels.Pages;

namespace RenraTor.Desktop.Views.Pages;

public partial class DashboardPageView : UserControl
{
    private DashboardPageViewModel? _wired;

    public DashboardPageView()
    {
        InitializeComponent();
        DataContextChanged += (_, _) => WireUp();
    }

    private void WireUp()
    {
        // Unhooking the previous view model first keeps a replaced context from still opening
        // editors here.
        if (_wired is not null) _wired.EditRequested -= OnEditRequested;
        _wired = DataContext as DashboardPageViewModel;
        if (_wired is not null) _wired.EditRequested += OnEditRequested;
    }

    /// <summary>
    /// Failures are captured and reported here, since exceptions from an async void handler would
    /// otherwise escape to the UI thread.
    /// </summary>
    private async void OnEditRequested(object? sender, PortalTask task)
    {
        try
        {
            if (App.Services is null) return;
            var owner = TopLevel.GetTopLevel(this) as Window;
            if (owner is null) return;
            var editVm = App.Services.GetRequiredService<EditTaskViewModel>();
            var editor = new EditTaskWindow(editVm, task, task.IsTicket);
            var updated = await editor.ShowDialog<PortalTask?>(owner);
            // A null result means the dialog closed without a change. The update goes to the
            // sender rather than to the currently wired view model.
            if (updated is not null && sender is DashboardPageViewModel vm)
                vm.ApplyUpdate(updated);
        }
        catch (Exception ex) { ErrorReporter.Capture("Dashboard.OpenEditTask", ex); }
    }
}
