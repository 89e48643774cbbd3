/*
 * Closes the window with the saved customer, or with null on cancel, in response to events from
 * the AddCustomerDialogViewModel set as DataContext.
 */
using System;
using Avalonia.Controls;
using RenraTor.Desktop.Models.Portal;
using RenraTor.Desktop.ViewModels;

namespace RenraTor.Desktop.Views;

public partial class AddCustomerDialog : Window
{
    /// <summary>
    /// Kept so that its handlers can be removed when DataContext changes.
    /// </summary>
    private AddCustomerDialogViewModel? _wired;

    public AddCustomerDialog()
    {
        InitializeComponent();
        DataContextChanged += (_, _) => WireUp();
    }

    private void WireUp()
    {
        // Detaches the previous view model so that a replaced DataContext can no longer close this
        // window.
        if (_wired != null)
        {
            _wired.Saved -= OnSaved;
            _wired.Cancelled -= OnCancelled;
        }
        _wired = DataContext as AddCustomerDialogViewModel;
        if (_wired != null)
        {
            _wired.Saved += OnSaved;
            _wired.Cancelled += OnCancelled;
        }
    }

    private void OnSaved(object? sender, PortalCustomer customer)
    {
        Close(customer);
    }

    private void OnCancelled(object? sender, EventArgs e)
    {
        Close(null);
    }
}
