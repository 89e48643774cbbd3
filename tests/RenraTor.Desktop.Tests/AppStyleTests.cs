using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Headless.XUnit;
using Avalonia.Media;
using Avalonia.VisualTree;

namespace RenraTor.Desktop.Tests;

public sealed class AppStyleTests
{
    /// <summary>The brand button classes take the brand brushes, and a state look applies only in its state.</summary>
    [AvaloniaFact]
    public void Primary_button_is_navy_until_disabled()
    {
        var button = new Button { Content = "Save", Classes = { "primary" } };
        var window = new Window { Content = button };
        window.Show();
        var navy = (ISolidColorBrush)App.Current!.FindResource("RenraTorNavyBrush")!;

        var presenter = button.GetVisualDescendants().OfType<ContentPresenter>().First();
        Assert.Equal(navy.Color, ((ISolidColorBrush)presenter.Background!).Color);

        button.IsEnabled = false;
        Assert.NotEqual(navy.Color, ((ISolidColorBrush)presenter.Background!).Color);
        window.Close();
    }
}
