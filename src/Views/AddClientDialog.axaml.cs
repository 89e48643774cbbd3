/*
 * Closes the dialog when its view model raises Saved or Cancelled, returning the saved client or
 * null as the dialog result.
 */
using System;
using Avalonia.Controls;
using RenraTor.Desktop.Models.Portal;
using RenraTor.Desktop.ViewModels;

namespace RenraTor.Desktop.Views;

public partial class AddClientDialog : Window
{
    private AddClientDialogViewModel? _wired;

    public AddClientDialog()
    {
        InitializeComponent();

        DataContextChanged += (_, _) => WireUp();
    }

    private void WireUp()
    {
        // Detach from the previous view model first, so a replaced DataContext can't still close
        // this window.
        if (_wired is not null)
        {
            _wired.Saved -= OnSaved;
            _wired.Cancelled -= OnCancelled;
        }

        // Non-matching DataContext types leave nothing subscribed.
        _wired = DataContext as AddClientDialogViewModel;

        if (_wired is not null)
        {
            _wired.Saved += OnSaved;
            _wired.Cancelled += OnCancelled;
        }
    }

    private void OnSaved(object? sender, PortalClient client)
    {
        Close(client);
    }

    private void OnCancelled(object? sender, EventArgs e)
    {
        Close(null);
    }
}
