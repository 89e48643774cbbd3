/*
 * Handles the task editor window's own input and defines item templates in code. A left press on
 * the resize grip starts a south-east resize drag, and Escape closes the window. The TaskCard
 * template turns each bound item into a borderless button wrapping a card; clicking it runs
 * SelectTaskCommand from the enclosing window's DataContext, passing the item itself. Card colours
 * are looked up by resource key at runtime, so the cards follow later changes to those resources.
 */
using System.Windows.Input;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using RenraTor.Desktop.ViewModels;

namespace RenraTor.Desktop.Views;

public partial class EditTaskWindow : Window
{
    private void OnResizePointerPressed(object? sender, PointerPressedEventArgs e)
    {
        // Only the left button starts a drag. Other buttons fall through unhandled.
        if (e.GetCurrentPoint(this).Properties.IsLeftButtonPressed)
        {
            // The south-east edge moves the bottom-right corner, so the window's top-left position
            // stays fixed while resizing.
            BeginResizeDrag(WindowEdge.SouthEast, e);
            e.Handled = true;
        }
    }

    protected override void OnKeyDown(KeyEventArgs e)
    {
        // The base handler runs before the Escape check, so its own key handling still takes
        // place.
        base.OnKeyDown(e);
        if (e.Key == Key.Escape)
        {
            Close();
            e.Handled = true;
        }
    }

    private static class ItemTemplates
    {
        /// <summary>
        /// Both template lambdas ignore their parameters; the item is reached only through the
        /// bindings, which resolve property names on the DataContext at runtime.
        /// </summary>
        public static readonly FuncDataTemplate<object> Label = new((_, _) =>
        {
            var text = new TextBlock();
            text.Bind(TextBlock.TextProperty, new Binding("Label"));
            return text;
        });

        public static readonly FuncDataTemplate<object> TaskCard = new((_, _) =>
        {
            var button = new Button
            {
                Background = Brushes.Transparent,
                BorderThickness = new Thickness(0),
                Padding = new Thickness(0),
                HorizontalContentAlignment = HorizontalAlignment.Stretch,
                Margin = new Thickness(0, 0, 0, 6),
                Cursor = new Cursor(StandardCursorType.Hand),
            };
            // The command lives on the window's view model, not on the item, so the binding climbs
            // to the nearest Window ancestor and reads its DataContext. A plain binding would look
            // for SelectTaskCommand on the item.
            button.Bind(Button.CommandProperty, new Binding("DataContext.SelectTaskCommand")
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(Window) },
            });
            // A path-less Binding yields the DataContext itself, so the clicked item becomes the
            // command parameter.
            button.Bind(Button.CommandParameterProperty, new Binding());

            var card = new Border
            {
                Background = Brushes.White,
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(6),
                Padding = new Thickness(12, 10, 12, 10),
            };
            // A resource observable, unlike a one-time lookup, re-applies the brush whenever the
            // resource resolves or changes once the card is in the visual tree.
            card.Bind(Border.BorderBrushProperty, card.GetResourceObservable("RenraTorGreyLightBrush"));
            button.Content = card;

            // The columns hold the stage badge (Auto), the details taking the remaining width (*),
            // the date (Auto) and the billable badge (Auto).
            var grid = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto,Auto") };
            card.Child = grid;

            // MinWidth keeps short codes in badges of equal width so the details column lines up
            // across cards.
            var stageBadge = new Border
            {
                CornerRadius = new CornerRadius(4),
                Padding = new Thickness(10, 4, 10, 4),
                VerticalAlignment = VerticalAlignment.Center,
                MinWidth = 76,
            };
            Grid.SetColumn(stageBadge, 0);
            stageBadge.Bind(Border.BackgroundProperty, stageBadge.GetResourceObservable("RenraTorTealBrush"));
            var stageText = new TextBlock
            {
                FontSize = 14,
                FontWeight = FontWeight.SemiBold,
                Foreground = Brushes.White,
                HorizontalAlignment = HorizontalAlignment.Center,
            };
            stageText.Bind(TextBlock.TextProperty, new Binding("Code"));
            stageBadge.Child = stageText;
            grid.Children.Add(stageBadge);

            var details = new StackPanel
            {
                Margin = new Thickness(14, 0, 0, 0),
                VerticalAlignment = VerticalAlignment.Center,
                Spacing = 2,
            };
            Grid.SetColumn(details, 1);

            // The title wraps to at most three lines, and longer text ends in an ellipsis.
            var title = new TextBlock
            {
                FontSize = 13,
                TextWrapping = TextWrapping.Wrap,
                MaxLines = 3,
                TextTrimming = TextTrimming.CharacterEllipsis,
            };
            title.Bind(TextBlock.TextProperty, new Binding("Title"));
            title.Bind(TextBlock.ForegroundProperty, title.GetResourceObservable("RenraTorNavyBrush"));
            details.Children.Add(title);

            var subtitle = new TextBlock { FontSize = 11 };
            subtitle.Bind(TextBlock.ForegroundProperty, subtitle.GetResourceObservable("RenraTorGreyBrush"));
            // The subtitle is built from inlines: client name, a space, " • ", another space, then
            // project name, giving two spaces on each side of the bullet.
            var clientRun = new Run();
            clientRun.Bind(Run.TextProperty, new Binding("ClientName"));
            subtitle.Inlines!.Add(clientRun);
            subtitle.Inlines.Add(" ");
            subtitle.Inlines.Add(new Run { Text = " • " });
            subtitle.Inlines.Add(" ");
            var projectRun = new Run();
            projectRun.Bind(Run.TextProperty, new Binding("ProjectName"));
            subtitle.Inlines.Add(projectRun);
            details.Children.Add(subtitle);
            grid.Children.Add(details);

            var date = new TextBlock
            {
                FontSize = 11,
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(10, 0, 10, 0),
            };
            Grid.SetColumn(date, 2);
            // "MMM d" formats a date as a short month and day, for example "Mar 5", following the
            // current culture.
            date.Bind(TextBlock.TextProperty, new Binding("Date") { StringFormat = "MMM d" });
            date.Bind(TextBlock.ForegroundProperty, date.GetResourceObservable("RenraTorGreyBrush"));
            grid.Children.Add(date);

            var billableBadge = new Border
            {
                CornerRadius = new CornerRadius(3),
                Padding = new Thickness(5, 2, 5, 2),
                VerticalAlignment = VerticalAlignment.Center,
            };
            Grid.SetColumn(billableBadge, 3);
            // A hidden badge takes no layout space, so the Auto column shrinks to zero for
            // non-billable items.
            billableBadge.Bind(Visual.IsVisibleProperty, new Binding("IsBillable"));
            billableBadge.Bind(Border.BackgroundProperty, billableBadge.GetResourceObservable("RenraTorOrangeBrush"));
            billableBadge.Child = new TextBlock
            {
                Text = "BILLABLE",
                FontSize = 9,
                FontWeight = FontWeight.SemiBold,
                Foreground = Brushes.White,
            };
            grid.Children.Add(billableBadge);

            // The button is the template's root, so a click anywhere on the card triggers the
            // command.
            return button;
        });
    }
}
