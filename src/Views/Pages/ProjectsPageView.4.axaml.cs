/*
 * Builds a clickable task row in code: a button that wraps a bordered grid. The grid shows the
 * title and subtitle, a status badge, due-date text and a progress percentage, all bound to the
 * row's data context. Clicking runs EditTaskCommand from the enclosing UserControl's DataContext
 * and passes the row item. Brushes come from application resources through SetResource, looked up
 * once while the row is built.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using RenraTor.Desktop.ViewModels.Pages;

namespace RenraTor.Desktop.Views.Pages;

public partial class ProjectsPageView : UserControl
{
    private partial class XamlClosure_25
    {
        public static object Build_3(IServiceProvider serviceProvider)
        {
            var rowButton = new Button();
            rowButton.Classes.Add("task-row-btn");
            // The command comes from the nearest ancestor UserControl's DataContext, not from the
            // row item, because the item holds only the row's data.
            rowButton.Bind(Button.CommandProperty, new Binding("DataContext.EditTaskCommand")
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor)
                {
                    AncestorType = typeof(UserControl)
                }
            });
            // A Binding with no path yields the DataContext itself, so the command receives the
            // whole task item.
            rowButton.Bind(Button.CommandParameterProperty, new Binding());

            var row = new Border();
            row.Classes.Add("task-row");
            rowButton.Content = row;

            // The star column 0 takes the remaining width for the titles. Columns 1, 3 and 5 are
            // fixed 14-pixel gaps, and the Auto columns 2, 4 and 6 size to the badge, due date and
            // progress. For example, in a 500-pixel grid with auto columns of 60, 80 and 40, the
            // titles get 500 - 42 - 180 = 278 pixels.
            var grid = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("*,14,Auto,14,Auto,14,Auto")
            };
            row.Child = grid;

            var titleStack = new StackPanel { Spacing = 3 };
            Grid.SetColumn(titleStack, 0);
            grid.Children.Add(titleStack);

            var titleText = new TextBlock
            {
                FontSize = 13,
                FontWeight = FontWeight.SemiBold,
                TextTrimming = TextTrimming.CharacterEllipsis
            };
            titleText.Bind(TextBlock.TextProperty, new Binding("Title"));
            SetResource(titleText, TextBlock.ForegroundProperty, "RenraTorNavyBrush");
            titleStack.Children.Add(titleText);

            var subtitleText = new TextBlock { FontSize = 11 };
            subtitleText.Bind(TextBlock.TextProperty, new Binding("Subtitle"));
            SetResource(subtitleText, TextBlock.ForegroundProperty, "RenraTorGreyBrush");
            titleStack.Children.Add(subtitleText);

            var statusBadge = new Border
            {
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(3),
                Padding = new Thickness(6, 2, 6, 2),
                VerticalAlignment = VerticalAlignment.Center
            };
            Grid.SetColumn(statusBadge, 2);
            SetResource(statusBadge, Border.BackgroundProperty, "RenraTorOffWhiteBrush");
            SetResource(statusBadge, Border.BorderBrushProperty, "RenraTorGreyLightBrush");
            grid.Children.Add(statusBadge);

            var statusText = new TextBlock
            {
                FontSize = 10,
                FontWeight = FontWeight.SemiBold
            };
            statusText.Bind(TextBlock.TextProperty, new Binding("Status"));
            SetResource(statusText, TextBlock.ForegroundProperty, "RenraTorGreyBrush");
            statusBadge.Child = statusText;

            var detailText = new TextBlock
            {
                FontSize = 11,
                VerticalAlignment = VerticalAlignment.Center
            };
            Grid.SetColumn(detailText, 4);
            detailText.Bind(TextBlock.TextProperty, new Binding("DueDateText"));
            SetResource(detailText, TextBlock.ForegroundProperty, "RenraTorGreyBrush");
            grid.Children.Add(detailText);

            var progressText = new TextBlock
            {
                FontSize = 11,
                VerticalAlignment = VerticalAlignment.Center
            };
            Grid.SetColumn(progressText, 6);
            SetResource(progressText, TextBlock.ForegroundProperty, "RenraTorGreyBrush");
            grid.Children.Add(progressText);

            // A bound Run plus a literal "%" Run makes a Progress of 40 render as "40%" without a
            // converter.
            var progressRun = new Run();
            progressRun.Bind(Run.TextProperty, new Binding("Progress"));
            progressText.Inlines!.Add(progressRun);
            progressText.Inlines.Add(new Run { Text = "%" });

            return rowButton;
        }

        private static void SetResource(AvaloniaObject target, AvaloniaProperty property, string key)
        {
            // If Application.Current is null or the key is missing, the property keeps its
            // default. SetValue stores a fixed value, so a resource that changes later is not
            // reflected.
            if (Application.Current is { } app && app.TryFindResource(key, out var value))
            {
                target.SetValue(property, value);
            }
        }
    }
}
