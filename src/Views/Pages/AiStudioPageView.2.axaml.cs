/*
 * Builds in code the visual tree for one scheduled job row. The row's DataContext supplies Title,
 * ScheduleDate and Status for the text and the date picker. The two buttons bind to commands on
 * the nearest ItemsControl's DataContext and pass the row's own DataContext as the parameter.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using RenraTor.Desktop.ViewModels.Pages;

namespace RenraTor.Desktop.Views.Pages;

public partial class AiStudioPageView : UserControl
{
    private partial class AiStudioPageBuilder
    {
        /// <summary>
        /// Each call creates a new, independent Border tree and returns it as an object.
        /// </summary>
        public static object BuildView(IServiceProvider serviceProvider)
        {
            // Only the bottom edge is drawn, so rows placed one above another are separated by a
            // single thin line.
            var border = new Border
            {
                Padding = new Thickness(14, 10, 14, 10),
                BorderThickness = new Thickness(0, 0, 0, 1),
                BorderBrush = new ImmutableSolidColorBrush(0xFFE5E7EB)
            };

            var grid = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("*,Auto,Auto,Auto")
            };
            border.Child = grid;

            var details = new StackPanel { Spacing = 2 };
            Grid.SetColumn(details, 0);
            grid.Children.Add(details);

            var title = new TextBlock { FontWeight = FontWeight.SemiBold };
            title.Bind(TextBlock.TextProperty, new Binding("Title"));
            details.Children.Add(title);

            var scheduled = new TextBlock { FontSize = 11 };
            // Binding to the resource observable means the foreground follows whatever the
            // resource lookup resolves to, including later changes.
            scheduled.Bind(TextBlock.ForegroundProperty, scheduled.GetResourceObservable("RenraTorGreyBrush"));
            // The "hh:mm tt" format gives a 12-hour clock with an AM/PM designator.
            scheduled.Bind(TextBlock.TextProperty, new Binding("ScheduleDate")
            {
                StringFormat = "Scheduled: {0:MM/dd/yyyy hh:mm tt}"
            });
            details.Children.Add(scheduled);

            var status = new TextBlock { FontSize = 10 };
            status.Bind(TextBlock.ForegroundProperty, status.GetResourceObservable("RenraTorGreyBrush"));
            status.Bind(TextBlock.TextProperty, new Binding("Status")
            {
                StringFormat = "status: {0}"
            });
            details.Children.Add(status);

            var datePicker = new DatePicker
            {
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(0, 0, 8, 0)
            };
            Grid.SetColumn(datePicker, 1);
            // Because the binding is TwoWay, a date picked here is written back to ScheduleDate,
            // the same property the "Scheduled:" text reads.
            datePicker.Bind(DatePicker.SelectedDateProperty, new Binding("ScheduleDate")
            {
                Mode = BindingMode.TwoWay
            });
            grid.Children.Add(datePicker);

            var rescheduleButton = new Button
            {
                Content = "Reschedule",
                Padding = new Thickness(8, 4, 8, 4),
                FontSize = 11,
                Margin = new Thickness(0, 0, 6, 0)
            };
            Grid.SetColumn(rescheduleButton, 2);
            // The path is resolved against the nearest ItemsControl ancestor, so the command comes
            // from the list's data context rather than the row's. Without such an ancestor, the
            // button gets no command.
            rescheduleButton.Bind(Button.CommandProperty, new Binding("DataContext.RescheduleJobCommand")
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor)
                {
                    AncestorType = typeof(ItemsControl)
                }
            });
            // A path-less Binding passes the row's own DataContext, which tells the command which
            // job to act on.
            rescheduleButton.Bind(Button.CommandParameterProperty, new Binding());
            grid.Children.Add(rescheduleButton);

            var cancelButton = new Button
            {
                Content = "Cancel",
                Padding = new Thickness(8, 4, 8, 4),
                FontSize = 11
            };
            Grid.SetColumn(cancelButton, 3);
            cancelButton.Bind(Button.CommandProperty, new Binding("DataContext.CancelJobCommand")
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor)
                {
                    AncestorType = typeof(ItemsControl)
                }
            });
            // This passes the row's DataContext in the same way as the Reschedule button, so
            // Cancel acts on this row's job.
            cancelButton.Bind(Button.CommandParameterProperty, new Binding());
            grid.Children.Add(cancelButton);

            return border;
        }
    }
}
