/*
 * Builds comment cards in code for a list of comments on this window. The shared template creates
 * a fresh card per item, and the card's plain bindings read the comment item: Initials, Creator,
 * DateDisplay, CommentText and IsMine. The edit and delete buttons instead reach up to the hosting
 * ItemsControl's DataContext for their commands and busy state, and pass the comment item itself
 * as the command parameter. Colours come from named resources bound as observables, so the card
 * follows resource changes.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Projektanker.Icons.Avalonia;

namespace RenraTor.Desktop.Views;

public partial class EditTaskWindow : Window
{
    /// <summary>
    /// The item argument is ignored; each card gets its data only through DataContext bindings
    /// resolved against the item it displays.
    /// </summary>
    public static IDataTemplate CommentTemplate { get; } =
        new FuncDataTemplate<object>((_, _) => BuildCommentCard());

    private static Control BuildCommentCard()
    {
        // The 8-unit bottom margin spaces out stacked cards.
        var card = new Border
        {
            Background = Brushes.White,
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(8),
            Padding = new Thickness(14, 12),
            Margin = new Thickness(0, 0, 0, 8)
        };
        SetResource(card, Border.BorderBrushProperty, "RenraTorGreyLightBrush");

        var layout = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,*") };
        card.Child = layout;

        // A 32x32 box with corner radius 16 (half the size) renders as a circle.
        var avatar = new Border
        {
            Width = 32,
            Height = 32,
            CornerRadius = new CornerRadius(16),
            VerticalAlignment = VerticalAlignment.Top,
            Child = new TextBlock
            {
                [!TextBlock.TextProperty] = new Binding("Initials"),
                FontSize = 11,
                FontWeight = FontWeight.SemiBold,
                Foreground = Brushes.White,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center
            }
        };
        SetResource(avatar, Border.BackgroundProperty, "RenraTorTealBrush");
        Grid.SetColumn(avatar, 0);
        layout.Children.Add(avatar);

        var content = new StackPanel
        {
            Margin = new Thickness(12, 0, 0, 0),
            Spacing = 3
        };
        Grid.SetColumn(content, 1);
        layout.Children.Add(content);

        // The author takes the remaining width, while the timestamp and the two buttons (columns 2
        // and 3) size to their content at the right.
        var header = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto,Auto,Auto") };
        content.Children.Add(header);

        var author = new TextBlock
        {
            [!TextBlock.TextProperty] = new Binding("Creator"),
            FontSize = 13,
            FontWeight = FontWeight.SemiBold
        };
        SetResource(author, TextBlock.ForegroundProperty, "RenraTorNavyBrush");
        Grid.SetColumn(author, 0);
        header.Children.Add(author);

        var timestamp = new TextBlock
        {
            [!TextBlock.TextProperty] = new Binding("DateDisplay"),
            FontSize = 11,
            VerticalAlignment = VerticalAlignment.Center
        };
        SetResource(timestamp, TextBlock.ForegroundProperty, "RenraTorGreyBrush");
        Grid.SetColumn(timestamp, 1);
        header.Children.Add(timestamp);

        header.Children.Add(CreateCommentButton(2, new Thickness(8, 0, 0, 0), "EditCommentCommand",
            "Edit your comment", "mdi-pencil-outline"));
        header.Children.Add(CreateCommentButton(3, new Thickness(0), "DeleteCommentCommand",
            "Delete your comment", "mdi-trash-can-outline"));

        content.Children.Add(new TextBlock
        {
            [!TextBlock.TextProperty] = new Binding("CommentText"),
            TextWrapping = TextWrapping.Wrap,
            FontSize = 13,
            Foreground = new ImmutableSolidColorBrush(0xFF0F1B26)
        });

        return card;
    }

    /// <summary>
    /// Visibility follows the item's IsMine, so only the viewer's own comments show edit and
    /// delete. The empty Binding passes the comment item as the parameter, letting the shared
    /// command know which comment to act on.
    /// </summary>
    private static Button CreateCommentButton(int column, Thickness margin, string commandName, string tip, string iconName)
    {
        var button = new Button
        {
            Margin = margin,
            [!Visual.IsVisibleProperty] = new Binding("IsMine"),
            [!InputElement.IsEnabledProperty] = ViewModelBinding("IsNotBusy"),
            [!Button.CommandProperty] = ViewModelBinding(commandName),
            [!Button.CommandParameterProperty] = new Binding()
        };
        button.Classes.Add("iconbtn");
        Grid.SetColumn(button, column);
        ToolTip.SetTip(button, tip);

        var icon = new Icon
        {
            Value = iconName,
            FontSize = 14
        };
        SetResource(icon, Projektanker.Icons.Avalonia.Icon.ForegroundProperty, "RenraTorGreyBrush");
        button.Content = icon;

        return button;
    }

    /// <summary>
    /// For example, "IsNotBusy" becomes the path "DataContext.IsNotBusy" on the nearest
    /// ItemsControl ancestor, so the card must be hosted inside one for these bindings to find a
    /// source.
    /// </summary>
    private static Binding ViewModelBinding(string property)
    {
        return new Binding("DataContext." + property)
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor)
            {
                AncestorType = typeof(ItemsControl)
            }
        };
    }

    /// <summary>
    /// Binding to the resource observable rather than reading the resource once lets the value
    /// resolve when the control joins the tree and update if the resource changes.
    /// </summary>
    private static void SetResource(Control target, AvaloniaProperty property, string key)
    {
        target.Bind(property, target.GetResourceObservable(key));
    }
}
