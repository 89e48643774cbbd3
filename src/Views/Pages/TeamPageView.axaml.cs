using System;
using Microsoft.Extensions.DependencyInjection;
using Avalonia.Controls;
using Avalonia.Interactivity;
using RenraTor.Desktop.ViewModels;
using RenraTor.Desktop.ViewModels.Pages;
using RenraTor.Desktop.Models;
using RenraTor.Desktop.Models.Portal;
using Avalonia.Media;

namespace RenraTor.Desktop.Views.Pages;

public partial class TeamPageView : UserControl
{
    private TeamPageViewModel? _wired;

    public TeamPageView()
    {
        InitializeComponent();
        DataContextChanged += (_, _) => WireUp();
    }

    // Wire task clicks on the member detail page.
    private void WireUp()
    {
        // Unsubscribe the old view model first, or each DataContext change adds a handler and one
        // request opens several editors.
        if (_wired is not null)
            _wired.OpenTaskRequested -= OnOpenTaskRequested;

        _wired = DataContext as TeamPageViewModel;
        if (_wired is not null)
            _wired.OpenTaskRequested += OnOpenTaskRequested;
    }

    /// <summary>
    /// Nothing awaits an async void handler, so its exceptions are handled only by the catch below.
    /// </summary>
    private async void OnOpenTaskRequested(object? sender, PortalTask task)
    {
        try
        {
            if (App.Services == null) return;
            // ShowDialog needs an owning Window; when detached or hosted elsewhere, the request is
            // dropped.
            if (TopLevel.GetTopLevel(this) is not Window owner) return;
            var teamVm = App.Services.GetRequiredService<EditTaskViewModel>();
            var window = new EditTaskWindow(teamVm, task, task.IsTicket);
            await window.ShowDialog<PortalTask?>(owner);
        }
        catch (Exception ex) { ErrorReporter.Capture("Team.OpenTask", ex); }
    }
}
