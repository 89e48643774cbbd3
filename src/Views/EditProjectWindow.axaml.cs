/*
 * Dialog that loads its edit-project view model when opened and closes when that view model
 * requests it, returning the changed flag as the result.
 */
using Avalonia.Controls;
using RenraTor.Desktop.ViewModels;

namespace RenraTor.Desktop.Views;

public partial class EditProjectWindow : Window
{
    private EditProjectDialogViewModel? _wired;

    public EditProjectWindow()
    {
        InitializeComponent();
        DataContextChanged += (_, _) => WireUp();
        Opened += async (_, _) =>
        {
            if (DataContext is EditProjectDialogViewModel vm)
                await vm.LoadAsync();
        };
    }

    private void WireUp()
    {
        // Detach the previous view model first, so a replaced DataContext can no longer close this
        // window.
        if (_wired != null) _wired.CloseRequested -= OnCloseRequested;
        _wired = DataContext as EditProjectDialogViewModel;
        if (_wired != null) _wired.CloseRequested += OnCloseRequested;
    }

    /// <summary>
    /// The flag becomes the dialog result awaited by ShowDialog callers.
    /// </summary>
    private void OnCloseRequested(object? sender, bool changed) => Close(changed);
}
