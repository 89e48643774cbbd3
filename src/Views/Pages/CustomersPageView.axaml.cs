/*
 * Code-behind for the customers page that opens add and edit customer dialogs when its view model
 * asks. Each DataContext change moves the event subscriptions to the new view model. Each handler
 * resolves a dialog view model from App.Services and shows the dialog modally over the owning
 * window. It then reports back to the sending page, and any exception is passed to ErrorReporter.
 */
using System;
using Avalonia.Controls;
using Microsoft.Extensions.DependencyInjection;
using RenraTor.Desktop.ViewModels;
using RenraTor.Desktop.ViewModels.Pages;

namespace RenraTor.Desktop.Views.Pages;

public partial class CustomersPageView : UserControl
{
    /// <summary>
    /// Remembered so that its handlers can be detached before rewiring.
    /// </summary>
    private CustomersPageViewModel? _wired;

    public CustomersPageView()
    {
        InitializeComponent();
        DataContextChanged += (_, _) => WireUp();
    }

    private void WireUp()
    {
        // Detach first; otherwise each DataContext change would add another subscription, and one
        // request would open several dialogs.
        if (_wired is not null)
        {
            _wired.AddRequested -= OnAddRequested;
            _wired.EditRequested -= OnEditRequested;
        }

        // A null or other-typed DataContext leaves nothing wired.
        _wired = DataContext as CustomersPageViewModel;
        if (_wired is not null)
        {
            _wired.AddRequested += OnAddRequested;
            _wired.EditRequested += OnEditRequested;
        }
    }

    private async void OnAddRequested(object? sender, EventArgs e)
    {
        try
        {
            if (App.Services is null) return;
            var owner = TopLevel.GetTopLevel(this) as Window;
            if (owner is null) return;

            var vm = App.Services.GetRequiredService<AddCustomerDialogViewModel>();
            vm.Reset();

            var dialog = new AddCustomerDialog { DataContext = vm };
            // A null result skips the callback; only a returned customer is passed to the sending
            // page.
            var created = await dialog.ShowDialog<Models.Portal.PortalCustomer?>(owner);
            if (created is not null && sender is CustomersPageViewModel page)
                await page.OnCustomerAdded(created);
        }
        catch (Exception ex)
        {
            ErrorReporter.Capture("OpenAddCustomer", ex);
        }
    }

    private async void OnEditRequested(object? sender, Models.Portal.PortalCustomer customer)
    {
        try
        {
            if (App.Services is null) return;
            var owner = TopLevel.GetTopLevel(this) as Window;
            if (owner is null) return;

            var vm = App.Services.GetRequiredService<EditCustomerDialogViewModel>();
            vm.Load(customer);

            var dialog = new EditCustomerDialog { DataContext = vm };
            await dialog.ShowDialog<Models.Portal.PortalCustomer?>(owner);

            // Whether saved or cancelled, refresh the page.
            if (sender is CustomersPageViewModel page)
                await page.OnCustomerEdited();
        }
        catch (Exception ex)
        {
            ErrorReporter.Capture("OpenEditCustomer", ex);
        }
    }
}
