/*
 * Builds in code the row template for a list of focus tasks: title, project name, due-date text
 * and a magnifier button that opens the task. CreateTaskRowTemplate returns a template whose
 * factory calls BuildFocusTaskRow for each item, and each row's bindings resolve against that
 * item.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Projektanker.Icons.Avalonia;
using RenraTor.Desktop.ViewModels.Pages;
using RenraTor.Desktop.Services;

namespace RenraTor.Desktop.Views.Pages;

public partial class TeamPageView : UserControl
{
    private FuncDataTemplate<object> CreateTaskRowTemplate()
    {
        // Both factory arguments are ignored; the row reaches its item only through bindings.
        return new FuncDataTemplate<object>((_, _) => BuildFocusTaskRow());
    }

    /// <summary>
    /// Yields null when the key is missing or the resource is not a brush, leaving that colour
    /// unset.
    /// </summary>
    private IBrush? FindBrush(string key) => this.FindResource(key) as IBrush;

    private Control BuildFocusTaskRow()
    {
        // The two star columns share the width that the Auto date column and the fixed 40-pixel
        // button column leave: 440 px with an 80 px date gives 160 px each.
        var grid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,*,Auto,40")
        };

        var title = new TextBlock
        {
            FontSize = 12,
            FontWeight = FontWeight.SemiBold,
            Foreground = FindBrush("RenraTorNavyBrush"),
            TextTrimming = TextTrimming.CharacterEllipsis,
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(0, 0, 8, 0)
        };
        Grid.SetColumn(title, 0);
        title.Bind(TextBlock.TextProperty, new Binding("Title"));
        grid.Children.Add(title);

        var detail = new TextBlock
        {
            FontSize = 12,
            Foreground = FindBrush("RenraTorGreyBrush"),
            TextTrimming = TextTrimming.CharacterEllipsis,
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(0, 0, 8, 0)
        };
        Grid.SetColumn(detail, 1);
        detail.Bind(TextBlock.TextProperty, new Binding("ProjectName"));
        grid.Children.Add(detail);

        var note = new TextBlock
        {
            FontSize = 11,
            Foreground = FindBrush("RenraTorGreyBrush"),
            VerticalAlignment = VerticalAlignment.Center
        };
        Grid.SetColumn(note, 2);
        note.Bind(TextBlock.TextProperty, new Binding("DueDateText"));
        grid.Children.Add(note);

        var detailsButton = new Button
        {
            VerticalAlignment = VerticalAlignment.Center,
            Content = new Icon
            {
                Value = "mdi-magnify",
                FontSize = 16,
                Foreground = FindBrush("RenraTorNavyBrush")
            }
        };
        Grid.SetColumn(detailsButton, 3);
        detailsButton.Classes.Add("iconbtn");
        // The row's data context is the task, so the command comes from the nearest ItemsControl
        // ancestor's data context; nameof ties the path to the view model property.
        detailsButton.Bind(Button.CommandProperty, new Binding($"DataContext.{nameof(TeamPageViewModel.OpenFocusTaskCommand)}")
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor)
            {
                AncestorType = typeof(ItemsControl)
            }
        });
        // A path-less binding passes the row's task itself as the command parameter.
        detailsButton.Bind(Button.CommandParameterProperty, new Binding());
        ToolTip.SetTip(detailsButton, "View task details");
        grid.Children.Add(detailsButton);

        // A bottom-only border draws a separator line under each row.
        return new Border
        {
            BorderBrush = FindBrush("RenraTorGreyLightBrush"),
            BorderThickness = new Thickness(0, 0, 0, 1),
            Padding = new Thickness(0, 6, 0, 6),
            Child = grid
        };
    }
}
