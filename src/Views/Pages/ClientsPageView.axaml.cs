/*
 * Connects a clients page view model to dialogs. Whenever the DataContext changes, the add-request
 * handler moves to the new view model, which also gets a confirmation callback. An add request
 * opens an add-client dialog seeded with the current company id, and any created client goes back
 * to the sending view model.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Microsoft.Extensions.DependencyInjection;
using RenraTor.Desktop.ViewModels;
using RenraTor.Desktop.ViewModels.Pages;

namespace RenraTor.Desktop.Views.Pages;

public partial class ClientsPageView : UserControl
{
    public ClientsPageView() {
        InitializeComponent();
        DataContextChanged += (_, _) => WireUp();
    }

    ClientsPageViewModel? _wired;

    void WireUp() {
        // Unsubscribe the previous view model so it no longer opens dialogs from this view.
        if (_wired != null) _wired.AddRequested -= OnAddRequested;
        _wired = DataContext as ClientsPageViewModel;
        if (_wired != null) {
            _wired.AddRequested += OnAddRequested;
            _wired.ConfirmAsync = ConfirmAsync;
        }
    }

    async System.Threading.Tasks.Task<bool> ConfirmAsync(string title, string message, string confirmText) {
        var owner = TopLevel.GetTopLevel(this) as Window;
        // Without an owning window, confirmation counts as declined.
        if (owner == null) return false;
        return await PromptDialog.ConfirmAsync(owner, title, message, confirmText, destructive: true);
    }

    async void OnAddRequested(object? sender, System.EventArgs e) {
        // This handler is async void, so failures are captured here instead of escaping.
        try {
            if (App.Services == null) return;
            var owner = TopLevel.GetTopLevel(this) as Window;
            if (owner == null) return;

            var vm = App.Services.GetRequiredService<AddClientDialogViewModel>();
            // Falls back to company id 0 when no view model is wired.
            vm.Reset(_wired?.CurrentCompanyId ?? 0);
            var dlg = new AddClientDialog { DataContext = vm };
            var created = await dlg.ShowDialog<Models.Portal.PortalClient?>(owner);
            if (created != null && sender is ClientsPageViewModel list) {
                await list.OnClientAdded(created);
            }
        } catch (System.Exception ex) {
            ErrorReporter.Capture("OpenAddClient", ex);
        }
    }
}
