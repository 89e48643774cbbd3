/*
 * Code-behind for the main window; its constructor only loads the markup layout.
 */
using Avalonia.Controls;

namespace RenraTor.Desktop.Views;

public partial class MainWindow : Window
{
    public MainWindow() => InitializeComponent();
}
