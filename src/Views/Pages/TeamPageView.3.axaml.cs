using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Projektanker.Icons.Avalonia;

namespace RenraTor.Desktop.Views.Pages;

public partial class TeamPageView : UserControl
{
    private void InitializeComponent()
    {
        BuildLayout();
    }

    private IDataTemplate CreateWorkloadBarTemplate() =>
        new FuncDataTemplate<object>((_, _) => BuildActivityHoursBarItem());

    private Control BuildWorkInProgressRow()
    {
        var grid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("1.5*,3*,1.2*,40")
        };

        var member = new TextBlock
        {
            FontSize = 13,
            FontWeight = FontWeight.SemiBold,
            Foreground = this.FindResource("RenraTorNavyBrush") as IBrush,
            VerticalAlignment = VerticalAlignment.Center
        };
        Grid.SetColumn(member, 0);
        member.Bind(TextBlock.TextProperty, new Binding("UserName"));
        grid.Children.Add(member);

        var title = new TextBlock
        {
            FontSize = 12,
            Foreground = this.FindResource("RenraTorGreyBrush") as IBrush,
            TextTrimming = TextTrimming.CharacterEllipsis,
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(0, 0, 8, 0)
        };
        Grid.SetColumn(title, 1);
        title.Bind(TextBlock.TextProperty, new Binding("Title"));
        grid.Children.Add(title);

        var status = new TextBlock
        {
            FontSize = 12,
            FontWeight = FontWeight.SemiBold,
            Foreground = this.FindResource("RenraTorOrangeBrush") as IBrush,
            VerticalAlignment = VerticalAlignment.Center
        };
        Grid.SetColumn(status, 2);
        status.Bind(TextBlock.TextProperty, new Binding("Status"));
        grid.Children.Add(status);

        var openButton = new Button
        {
            VerticalAlignment = VerticalAlignment.Center,
            Content = new Icon
            {
                Value = "mdi-open-in-new",
                FontSize = 16,
                Foreground = this.FindResource("RenraTorNavyBrush") as IBrush
            }
        };
        openButton.Classes.Add("iconbtn");
        Grid.SetColumn(openButton, 3);
        openButton.Bind(Button.CommandProperty, new Binding("DataContext.OpenWorkTaskCommand")
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor)
            {
                AncestorType = typeof(ItemsControl)
            }
        });
        openButton.Bind(Button.CommandParameterProperty, new Binding());
        ToolTip.SetTip(openButton, "Open task");
        grid.Children.Add(openButton);

        return new Border
        {
            BorderBrush = this.FindResource("RenraTorGreyLightBrush") as IBrush,
            BorderThickness = new Thickness(0, 0, 0, 1),
            Padding = new Thickness(16, 10, 16, 10),
            Child = grid
        };
    }

    private Control BuildActivityHoursBarItem()
    {
        var grid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("180,*"),
            Margin = new Thickness(0, 2, 0, 2)
        };

        var label = new TextBlock
        {
            FontSize = 12,
            Foreground = this.FindResource("RenraTorGreyBrush") as IBrush,
            TextTrimming = TextTrimming.CharacterEllipsis,
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(0, 0, 8, 0)
        };
        Grid.SetColumn(label, 0);
        label.Bind(TextBlock.TextProperty, new Binding("Service"));
        grid.Children.Add(label);

        var barPanel = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 6
        };
        Grid.SetColumn(barPanel, 1);

        var bar = new Border
        {
            Height = 14,
            CornerRadius = new CornerRadius(2),
            Background = new ImmutableSolidColorBrush(Color.FromUInt32(0xFF5B9BD5)),
            VerticalAlignment = VerticalAlignment.Center
        };
        bar.Bind(Layoutable.WidthProperty, new Binding("BarWidth"));
        barPanel.Children.Add(bar);

        var value = new TextBlock
        {
            FontSize = 11,
            Foreground = this.FindResource("RenraTorNavyBrush") as IBrush,
            VerticalAlignment = VerticalAlignment.Center
        };
        value.Bind(TextBlock.TextProperty, new Binding("HoursDisplay"));
        barPanel.Children.Add(value);

        grid.Children.Add(barPanel);
        return grid;
    }
}
