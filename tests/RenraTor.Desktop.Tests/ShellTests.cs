/*
 * Checks the program's wiring without a portal: the pages App.ConfigureServices registers, the
 * views ViewLocator builds for them, and the brand button style under the headless App.
 */
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Headless.XUnit;
using Avalonia.Media;
using Avalonia.VisualTree;
using Microsoft.Extensions.DependencyInjection;
using RenraTor.Desktop.ViewModels.Pages;
using RenraTor.Desktop.Views;

namespace RenraTor.Desktop.Tests;

public sealed class ShellTests
{
    /// <summary>Every page the program registers gets its entry, in order, and a view through the ViewLocator.</summary>
    [AvaloniaFact]
    public void Each_registered_page_has_a_view()
    {
        // Cast to ServiceProvider so the using declaration disposes it.
        using var services = (ServiceProvider)App.ConfigureServices(new ServiceCollection()).BuildServiceProvider();
        var pages = services.GetServices<PageViewModel>().ToList();
        // The exact navigation keys, in the order the menu lists them.
        Assert.Equal(new[] { "dashboard", "tasks", "tickets", "projects", "team", "customers", "notes", "spaces",
            "aistudio", "notifications", "logs", "settings", "account" }, pages.Select(p => p.NavKey));

        // A TextBlock from Build counts here as a page without a view.
        var locator = new ViewLocator();
        foreach (var page in pages)
            Assert.IsNotType<TextBlock>(locator.Build(page));
    }

    /// <summary>The brand button classes take the brand brushes, and a state look applies only in its state.</summary>
    [AvaloniaFact]
    public void Primary_button_is_navy_until_disabled()
    {
        var button = new Button { Content = "Save", Classes = { "primary" } };
        var window = new Window { Content = button };
        // Showing the window applies the button's template, so its ContentPresenter exists.
        window.Show();
        var navy = (ISolidColorBrush)App.Current!.FindResource("RenraTorNavyBrush")!;

        var presenter = button.GetVisualDescendants().OfType<ContentPresenter>().First();
        Assert.Equal(navy.Color, ((ISolidColorBrush)presenter.Background!).Color);

        // Disabling the button must drop the navy background.
        button.IsEnabled = false;
        Assert.NotEqual(navy.Color, ((ISolidColorBrush)presenter.Background!).Color);
        window.Close();
    }
}
