using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Media;

namespace RenraTor.Desktop.Views;

/// <summary>
/// Small themed modal dialog. Two modes share one window:
///  - a confirm (message + OK/Cancel) -> result "ok" on OK, null on Cancel
///  - a text prompt (input box)        -> the trimmed typed text on OK, null on Cancel/blank
/// Use <see cref="ConfirmAsync"/> / <see cref="PromptAsync"/> rather than new'ing this up.
/// </summary>
public partial class PromptDialog : Window
{
    private bool _isPrompt;

    public PromptDialog()
    {
        InitializeComponent();
    }

    /// <summary>Yes/No style confirmation. <paramref name="destructive"/> renders the OK button red.</summary>
    public static async Task<bool> ConfirmAsync(Window owner, string title, string message,
        string confirmText = "OK", bool destructive = false)
    {
        var dlg = new PromptDialog { Title = title };
        dlg.HeaderText.Text = title;
        dlg.MessageText.Text = message;
        dlg.OkButton.Content = confirmText;

        if (destructive)
        {
            dlg.OkButton.Background = new SolidColorBrush(Color.Parse("#C0392B"));
            dlg.OkButton.Foreground = Brushes.White;
        }

        var result = await dlg.ShowDialog<string?>(owner);
        // Only OK closes with a non-null value; Cancel, Escape and closing the window all give
        // null, so they read as false.
        return result != null;
    }

    /// <summary>Single-line input prompt. Returns the trimmed text, or null if cancelled / left blank.</summary>
    public static async Task<string?> PromptAsync(Window owner, string title, string message,
        string? initialValue = null, string confirmText = "Save", string? watermark = null)
    {
        var dlg = new PromptDialog { Title = title, _isPrompt = true };
        dlg.HeaderText.Text = title;
        dlg.MessageText.Text = message;
        // Hidden when blank so an empty line takes no room in the layout.
        dlg.MessageText.IsVisible = !string.IsNullOrWhiteSpace(message);
        dlg.OkButton.Content = confirmText;

        dlg.InputBox.IsVisible = true;
        dlg.InputBox.Text = initialValue ?? string.Empty;
        dlg.InputBox.Watermark = watermark;

        // Focus + select all once the window is shown so the user can just start typing.
        dlg.Opened += (_, _) =>
        {
            dlg.InputBox.Focus();
            dlg.InputBox.SelectAll();
        };

        var result = await dlg.ShowDialog<string?>(owner);
        // OnOkClick already trims. This check covers the null that comes back from Cancel or
        // closing the window.
        return string.IsNullOrWhiteSpace(result) ? null : result!.Trim();
    }

    private void OnOkClick(object? sender, RoutedEventArgs e)
    {
        if (_isPrompt)
        {
            var text = InputBox.Text?.Trim();
            // OK then leaves the window open, so Cancel or closing the window is the only way out
            // while the box is blank or only spaces.
            if (string.IsNullOrEmpty(text)) return; // don't accept a blank prompt
            Close(text);
        }
        else
        {
            Close("ok");
        }
    }

    private void OnCancelClick(object? sender, RoutedEventArgs e) => Close(null);

    private void OnInputKeyDown(object? sender, KeyEventArgs e)
    {
        if (e.Key == Key.Enter)
        {
            // Marking Enter handled stops it reaching the window's default-button handling, so one
            // key press runs the OK path only once.
            e.Handled = true;
            OnOkClick(sender, e);
        }
    }
}
