using System;
using Avalonia.Controls;
using RenraTor.Desktop.Models.Portal;
using RenraTor.Desktop.ViewModels;

namespace RenraTor.Desktop.Views;

/// <summary>
/// Modal for editing a portal customer (name, billing email, phone, fax,
/// billing address, status). Closes with the view model's target customer
/// as the dialog result.
/// </summary>
public partial class EditCustomerDialog : Window
{
    /// <summary>
    /// Tracks the one view model currently subscribed, so it can be detached later.
    /// </summary>
    private EditCustomerDialogViewModel? _wired;

    public EditCustomerDialog()
    {
        InitializeComponent();
        DataContextChanged += (_, _) => WireUp();
    }

    private void WireUp()
    {
        // Detach from the previous view model first, so a replaced DataContext can no longer close
        // this window and repeated changes never stack duplicate handlers.
        if (_wired is not null)
            _wired.CloseRequested -= OnCloseRequested;

        _wired = DataContext as EditCustomerDialogViewModel;
        if (_wired is not null)
            _wired.CloseRequested += OnCloseRequested;
    }

    private void OnCloseRequested(object? sender, EventArgs e)
    {
        // Hand the target back to the parent.
        PortalCustomer? result = _wired?.Target;
        Close(result);
    }
}
