using Avalonia.Controls;
using Avalonia.Interactivity;
using RenraTor.Desktop.ViewModels.Pages;

namespace RenraTor.Desktop.Views;

/// <summary>
/// A note's revision history (DataContext: <see cref="NoteHistoryViewModel"/>, loaded when the
/// window opens). Restore closes with the chosen revision; Cancel closes with null.
/// </summary>
public partial class NoteHistoryWindow : Window
{
    public NoteHistoryWindow()
    {
        InitializeComponent();
        Opened += async (_, _) =>
        {
            if (DataContext is NoteHistoryViewModel vm) await vm.LoadAsync();
        };
    }

    private void OnRestoreClick(object? sender, RoutedEventArgs e)
    {
        if (RevisionList.SelectedItem is NoteRevisionItem item) Close(item.Source);
    }

    private void OnCancelClick(object? sender, RoutedEventArgs e) => Close(null);
}
