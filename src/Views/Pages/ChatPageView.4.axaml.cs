/*
 * Builds in code the template for one row of the room member list: an initials avatar, a name
 * block with admin and owner markers, and three member action buttons. Fields such as Initials,
 * DisplayName, IsAdmin and the Can* flags bind to the member item. Each button instead reaches the
 * enclosing UserControl's DataContext for its command and enabled state, and passes the member
 * item as the command parameter. InitializeComponent loads the view's XAML markup.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Projektanker.Icons.Avalonia;
using RenraTor.Desktop.ViewModels.Pages;

namespace RenraTor.Desktop.Views.Pages;

public partial class ChatPageView : UserControl
{
    private void InitializeComponent()
    {
        AvaloniaXamlLoader.Load(this);
    }

    // Row of the room member list: avatar, name with admin/owner markers and member actions.
    private static Control BuildMemberRow()
    {
        // Column 0 is the avatar, column 1 takes the remaining width for the name, and columns 2
        // to 4 hold the promote, demote and remove buttons in that order.
        var row = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto,Auto,Auto"),
            Margin = new Thickness(4, 5, 4, 5)
        };

        // A corner radius of 14 on a 28 by 28 border is half the side, so the avatar renders as a
        // circle.
        var avatar = new Border
        {
            Width = 28,
            Height = 28,
            CornerRadius = new CornerRadius(14),
            Background = FindBrush("RenraTorTealBrush"),
            Margin = new Thickness(0, 0, 8, 0),
            Child = new TextBlock
            {
                [!TextBlock.TextProperty] = new Binding("Initials"),
                Foreground = Brushes.White,
                FontSize = 12,
                FontWeight = FontWeight.SemiBold,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center
            }
        };
        Grid.SetColumn(avatar, 0);
        row.Children.Add(avatar);

        var nameBlock = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 4,
            VerticalAlignment = VerticalAlignment.Center
        };
        Grid.SetColumn(nameBlock, 1);

        // Shown only when the member's IsAdmin is true.
        var adminStar = new Icon
        {
            Value = "mdi-star",
            FontSize = 12,
            Foreground = new SolidColorBrush(Color.FromUInt32(0xFFE0A800)),
            [!Visual.IsVisibleProperty] = new Binding("IsAdmin")
        };
        ToolTip.SetTip(adminStar, "Room admin");
        nameBlock.Children.Add(adminStar);

        nameBlock.Children.Add(new TextBlock
        {
            [!TextBlock.TextProperty] = new Binding("DisplayName"),
            FontSize = 12,
            Foreground = FindBrush("RenraTorNavyBrush"),
            TextTrimming = TextTrimming.CharacterEllipsis
        });

        // The "(owner)" label is hidden unless IsOwner is true.
        nameBlock.Children.Add(new TextBlock
        {
            Text = "(owner)",
            FontSize = 10,
            VerticalAlignment = VerticalAlignment.Center,
            Foreground = FindBrush("RenraTorGreyBrush"),
            [!Visual.IsVisibleProperty] = new Binding("IsOwner")
        });
        row.Children.Add(nameBlock);

        row.Children.Add(CreateMemberActionButton(2, "CanPromote", "Promote to room admin", "PromoteMemberCommand",
            "mdi-arrow-up-bold-outline", new SolidColorBrush(Color.FromUInt32(0xFF198754))));
        row.Children.Add(CreateMemberActionButton(3, "CanDemote", "Demote to member", "DemoteMemberCommand",
            "mdi-arrow-down-bold-outline", new SolidColorBrush(Color.FromUInt32(0xFFDC3545))));
        row.Children.Add(CreateMemberActionButton(4, "CanRemove", "Remove from space", "RemoveMemberCommand",
            "mdi-account-minus-outline", FindBrush("RenraTorGreyBrush")));

        return row;
    }

    /// <summary>
    /// Each button is shown only when the member's visibilityPath flag is true.
    /// </summary>
    private static Button CreateMemberActionButton(int column, string visibilityPath, string tip, string commandName,
        string iconValue, IBrush? iconBrush)
    {
        // The IsEnabled binding negates the page's IsSending, so every action button is disabled
        // while a send is in progress. The command is looked up by name on the ancestor
        // UserControl's DataContext because the row's own DataContext is the member item. The
        // path-less CommandParameter binding hands that member item to the command.
        var button = new Button
        {
            [!Visual.IsVisibleProperty] = new Binding(visibilityPath),
            [!InputElement.IsEnabledProperty] = new Binding("DataContext." + nameof(ChatPageViewModel.IsSending))
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(UserControl) },
                Converter = BoolConverters.Not
            },
            [!Button.CommandProperty] = new Binding("DataContext." + commandName)
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(UserControl) }
            },
            [!Button.CommandParameterProperty] = new Binding(),
            Content = new Icon
            {
                Value = iconValue,
                FontSize = 14,
                Foreground = iconBrush
            }
        };
        // Adds the "iconbtn" style class to the button.
        button.Classes.Add("iconbtn");
        Grid.SetColumn(button, column);
        ToolTip.SetTip(button, tip);
        return button;
    }
}
