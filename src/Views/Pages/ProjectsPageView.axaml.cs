/*
 * Hosts the projects page and links its view model to modal editor windows. Each DataContext
 * change detaches the old ProjectsPageViewModel, subscribes to EditRequested on the new one, and
 * hands it a project-dialog callback. Task edits open over the owning window, and a non-null
 * result goes back to the view model that raised the event.
 */
using System;
using System.Threading.Tasks;
using Avalonia.Controls;
using Microsoft.Extensions.DependencyInjection;
using RenraTor.Desktop.Models.Portal;
using RenraTor.Desktop.ViewModels;
using RenraTor.Desktop.ViewModels.Pages;

namespace RenraTor.Desktop.Views.Pages;

public partial class ProjectsPageView : UserControl
{
    /// <summary>
    /// Remembers the subscribed view model so its handler can be detached before switching.
    /// </summary>
    private ProjectsPageViewModel? _wired;

    public ProjectsPageView()
    {
        InitializeLayout();

        // Wire the editor dialogs once per DataContext change (prevents duplicate
        // subscriptions that would open the editor multiple times).
        DataContextChanged += (_, _) => WireUp();
    }

    private void WireUp()
    {
        if (_wired != null)
        {
            _wired.EditRequested -= OnEditRequested;
        }

        // A DataContext of any other type leaves nothing wired.
        _wired = DataContext as ProjectsPageViewModel;

        if (_wired != null)
        {
            _wired.EditRequested += OnEditRequested;
            _wired.ShowProjectDialogAsync = ShowProjectDialogAsync;
        }
    }

    private async Task<bool> ShowProjectDialogAsync(EditProjectDialogViewModel vm)
    {
        var owner = TopLevel.GetTopLevel(this) as Window;
        // Dialogs need an owning Window; without one the callback reports false.
        if (owner == null) return false;

        var window = new EditProjectWindow { DataContext = vm };
        var result = await window.ShowDialog<bool>(owner);
        // A cancel still reports true if the view model flagged changes.
        return result || vm.Changed;
    }

    /// <summary>
    /// Exceptions from async void would reach no caller, so they are caught and reported here.
    /// </summary>
    private async void OnEditRequested(object? sender, PortalTask task)
    {
        try
        {
            if (App.Services == null) return;

            var owner = TopLevel.GetTopLevel(this) as Window;
            if (owner == null) return;

            var dialogVm = App.Services.GetRequiredService<EditTaskViewModel>();
            var window = new EditTaskWindow(dialogVm, task, isTicket: false);
            var result = await window.ShowDialog<PortalTask?>(owner);

            // Uses sender rather than _wired, so the update goes to the view model that raised the
            // request.
            if (result != null && sender is ProjectsPageViewModel vm)
            {
                vm.ApplyTaskUpdate(result);
            }
        }
        catch (Exception ex)
        {
            ErrorReporter.Capture("Projects.OpenEditTask", ex);
        }
    }
}
