using System;
using Microsoft.Extensions.DependencyInjection;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using RenraTor.Desktop.ViewModels;
using RenraTor.Desktop.ViewModels.Pages;
using RenraTor.Desktop.Models;
using RenraTor.Desktop.Models.Portal;
using Avalonia.Media;

namespace RenraTor.Desktop.Views.Pages;

public partial class TeamPageView : UserControl
{
    /// <summary>
    /// The view model this view is currently subscribed to, kept so its OpenTaskRequested handler
    /// can be detached later.
    /// </summary>
    private TeamPageViewModel? _wired;

    public TeamPageView()
    {
        InitializeComponent();
        // Every data context change re-runs WireUp, so the subscription follows whichever view
        // model is current.
        DataContextChanged += (_, _) => WireUp();
    }

    // Wire task clicks on the member detail page.
    private void WireUp()
    {
        // Detach from the previous view model first; otherwise a replaced one would still open
        // dialogs here, and reassigning the same one would subscribe it twice.
        if (_wired is not null)
            _wired.OpenTaskRequested -= OnOpenTaskRequested;

        // Any context that isn't a TeamPageViewModel, null included, leaves nothing subscribed.
        _wired = DataContext as TeamPageViewModel;
        if (_wired is not null)
            _wired.OpenTaskRequested += OnOpenTaskRequested;
    }

    private async void OnOpenTaskRequested(object? sender, PortalTask task)
    {
        try
        {
            // Both guards skip the dialog silently: no service container, or no owning Window for
            // a modal dialog.
            if (App.Services == null) return;
            if (TopLevel.GetTopLevel(this) is not Window owner) return;
            var teamVm = App.Services.GetRequiredService<EditTaskViewModel>();
            var window = new EditTaskWindow(teamVm, task, task.IsTicket);
            // The dialog result is discarded; failures are reported under "Team.OpenTask" instead
            // of escaping this async void handler.
            await window.ShowDialog<PortalTask?>(owner);
        }
        catch (Exception ex) { ErrorReporter.Capture("Team.OpenTask", ex); }
    }

    /// <summary>The overview's member row, built by <see cref="XamlClosure_28.Build_1"/> with this view as the root.</summary>
    private Control BuildTeamSummaryRow() =>
        (Control)XamlClosure_28.Build_1(new CompiledAvaloniaXaml.XamlIlContext.Context<TeamPageView>(null, [], XamlClosure_28.BaseUri) { RootObject = this });

    private partial class XamlClosure_28
    {
        /// <summary>
        /// Base URI for every context built for this view's member rows.
        /// </summary>
        public const string BaseUri = "avares://RenraTor.Desktop/Views/Pages/TeamPageView.axaml";

        /// <summary>A row's own context over the caller's provider, with the caller's root view.</summary>
        private static CompiledAvaloniaXaml.XamlIlContext.Context<TeamPageView> CreateContext(IServiceProvider serviceProvider) =>
            new(serviceProvider, [], BaseUri)
            {
                RootObject = (serviceProvider.GetService(typeof(IRootObjectProvider)) as IRootObjectProvider)?.RootObject as TeamPageView
            };
    }
}
