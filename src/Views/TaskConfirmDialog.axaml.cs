using Avalonia.Controls;
using Avalonia.Interactivity;

namespace RenraTor.Desktop.Views;

/// <summary>
/// Themed OK/Cancel confirm modal.
/// </summary>
public partial class TaskConfirmDialog : Window
{
    public TaskConfirmDialog()
    {
        InitializeComponent();
        // Close(value) ends the modal and becomes the ShowDialog result.
        OkButton.Click     += (_, _) => Close(true);
        CancelButton.Click += (_, _) => Close(false);
    }

    /// <summary>Convenience constructor — heading, message and OK label.</summary>
    public TaskConfirmDialog(string title, string message, string okText = "OK") : this()
    {
        Title = title;
        HeadingText.Text = title;
        MessageText.Text = message;
        OkButton.Content = okText;
    }

    /// <summary>True = OK pressed, false = Cancel / closed without OK.</summary>
    public static async Task<bool> AskAsync(Window owner, string title, string message,
        string okText = "OK")
    {
        var d = new TaskConfirmDialog(title, message, okText);
        // Closing the window without a button yields default(bool), so any dismissal other than OK
        // reads as false.
        return await d.ShowDialog<bool>(owner);
    }
}
