/*
 * Sizes a text box's height to fit its content, and builds in code a bordered card that shows an
 * item's Title, Preview and UpdatedAt and offers Open and Archive buttons. The card's bindings
 * read the DataContext it inherits. The buttons get their commands from the nearest enclosing
 * ItemsControl's DataContext and pass their own DataContext as the command parameter.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.Threading;
using RenraTor.Desktop.ViewModels.Pages;

namespace RenraTor.Desktop.Views.Pages;

public partial class AiStudioPageView : UserControl
{
    private void OnTextChanged(object? sender, TextChangedEventArgs e)
    {
        if (sender is TextBox tb)
        {
            const double maxHeight = 200;
            // Clearing the fixed height first lets the measure report the content's natural height
            // rather than the height set last time.
            tb.Height = double.NaN;
            tb.UpdateLayout();
            var desired = tb.DesiredSize.Height;
            // Keeps the height between 22 and 200, so a desired height of 350 becomes 200 and one
            // of 10 becomes 22.
            tb.Height = Math.Clamp(desired, 22, maxHeight);
        }
    }

    private partial class AiStudioPageBuilder
    {
        public static object BuildContent(IServiceProvider serviceProvider)
        {
            var border = new Border
            {
                Margin = new Thickness(0, 2, 0, 2),
                Padding = new Thickness(8, 6, 8, 6),
                CornerRadius = new CornerRadius(6),
                BorderThickness = new Thickness(1),
                BorderBrush = new ImmutableSolidColorBrush(0xFFE1E1E1)
            };

            var panel = new StackPanel { Spacing = 2 };
            border.Child = panel;

            // If the resource is missing or is not a brush, the detail and timestamp lines keep
            // their default foreground.
            var greyBrush = Application.Current?.FindResource("RenraTorGreyBrush") as IBrush;

            var title = new TextBlock
            {
                FontWeight = FontWeight.SemiBold,
                FontSize = 12
            };
            title.Bind(TextBlock.TextProperty, new Binding("Title"));
            panel.Children.Add(title);

            var detail = new TextBlock { FontSize = 10 };
            detail.Bind(TextBlock.TextProperty, new Binding("Preview"));
            if (greyBrush != null) detail.Foreground = greyBrush;
            panel.Children.Add(detail);

            var timestamp = new TextBlock { FontSize = 10 };
            timestamp.Bind(TextBlock.TextProperty, new Binding("UpdatedAt") { StringFormat = "{0:MM/dd/yyyy HH:mm}" });
            if (greyBrush != null) timestamp.Foreground = greyBrush;
            panel.Children.Add(timestamp);

            var actions = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Spacing = 6
            };
            panel.Children.Add(actions);

            actions.Children.Add(CreateActionButton("Open", "SelectThreadCommand"));
            actions.Children.Add(CreateActionButton("Archive", "ArchiveThreadCommand"));

            return border;
        }

        private static Button CreateActionButton(string text, string commandName)
        {
            var button = new Button
            {
                Content = text,
                Padding = new Thickness(6, 2, 6, 2),
                FontSize = 10
            };
            // The FindAncestor search walks up to the nearest ItemsControl, so the command comes
            // from that control's DataContext.
            button.Bind(Button.CommandProperty, new Binding($"DataContext.{commandName}")
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor)
                {
                    AncestorType = typeof(ItemsControl)
                }
            });
            // A path-less binding passes the button's own DataContext to the command.
            button.Bind(Button.CommandParameterProperty, new Binding());
            return button;
        }
    }
}
