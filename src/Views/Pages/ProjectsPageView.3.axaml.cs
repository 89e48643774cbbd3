// ============================================
// src/RenraTor.Desktop/Views/Pages/ProjectsPageView.axaml.cs
// ============================================
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Immutable;

namespace RenraTor.Desktop.Views.Pages;

public partial class ProjectsPageView : UserControl
{
    private partial class ProjectsPageContentBuilder
    {
        /// <summary>
        /// Builds, entirely in code, one project card for a list of projects. The card is a Button
        /// that holds a bordered StackPanel, and that panel holds a row of two badges, the name,
        /// the client, two count columns and a progress header with a bar beneath it. Each text and
        /// value binds to a property path on the card's DataContext, which is the project item. The
        /// button's command comes from the nearest UserControl's DataContext and receives the item
        /// itself. CreateCount builds each count column, and UseResource gives every brush a
        /// key-based resource binding.
        /// </summary>
        public static object BuildContent(IServiceProvider serviceProvider)
        {
            var card = new Button
            {
                Width = 320,
                Margin = new Thickness(0, 0, 12, 12)
            };
            card.Classes.Add("project-card");
            // The card's own DataContext is the project item, so the command has to be found
            // elsewhere. FindAncestor with AncestorType UserControl walks up to the first
            // enclosing UserControl, and the binding reads OpenProjectCommand from that control's
            // DataContext.
            card.Bind(Button.CommandProperty, new Binding("DataContext.OpenProjectCommand")
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor)
                {
                    AncestorType = typeof(UserControl)
                }
            });
            // A Binding with no path binds to the DataContext itself. The whole project item is
            // therefore passed as the parameter of OpenProjectCommand.
            card.Bind(Button.CommandParameterProperty, new Binding());

            var cardBorder = new Border
            {
                Padding = new Thickness(16)
            };
            cardBorder.Classes.Add("card");
            // The card's element tree nests as Button, then the "card" Border, then the body
            // StackPanel. Every section below is added to that body in top-to-bottom order.
            card.Content = cardBorder;

            var body = new StackPanel { Spacing = 8 };
            cardBorder.Child = body;

            // Badges
            var badges = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Spacing = 8
            };
            body.Children.Add(badges);

            var codeBadge = new Border
            {
                CornerRadius = new CornerRadius(3),
                Padding = new Thickness(6, 2, 6, 2)
            };
            // UseResource is used here instead of setting the brush directly. This way the brush
            // is looked up by key from this element's place in the tree and follows the resource
            // whenever the lookup produces a new value.
            UseResource(codeBadge, Border.BackgroundProperty, "RenraTorTealBrush");
            badges.Children.Add(codeBadge);

            var codeText = new TextBlock
            {
                FontSize = 9,
                FontWeight = FontWeight.SemiBold,
                Foreground = new ImmutableSolidColorBrush(Colors.White)
            };
            // The group id is shown as the badge text. White text is drawn over the teal resource
            // background.
            codeText.Bind(TextBlock.TextProperty, new Binding("IntGroupId"));
            codeBadge.Child = codeText;

            var statusBadge = new Border
            {
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(3),
                Padding = new Thickness(6, 2, 6, 2)
            };
            // The status badge uses a light background with a one-pixel grey outline, which sets
            // it apart from the filled code badge.
            UseResource(statusBadge, Border.BackgroundProperty, "RenraTorOffWhiteBrush");
            UseResource(statusBadge, Border.BorderBrushProperty, "RenraTorGreyLightBrush");
            badges.Children.Add(statusBadge);

            var statusText = new TextBlock
            {
                FontSize = 9,
                FontWeight = FontWeight.SemiBold
            };
            statusText.Bind(TextBlock.TextProperty, new Binding("Status"));
            UseResource(statusText, TextBlock.ForegroundProperty, "RenraTorGreyBrush");
            statusBadge.Child = statusText;

            // Title and client
            var nameText = new TextBlock
            {
                FontSize = 15,
                FontWeight = FontWeight.SemiBold,
                TextWrapping = TextWrapping.Wrap,
                MaxLines = 2,
                TextTrimming = TextTrimming.CharacterEllipsis
            };
            // Because MaxLines is 2 and trimming is set, a long group name wraps onto a second
            // line and is then cut off with an ellipsis instead of growing the card.
            nameText.Bind(TextBlock.TextProperty, new Binding("StrGroupName"));
            UseResource(nameText, TextBlock.ForegroundProperty, "RenraTorNavyBrush");
            body.Children.Add(nameText);

            var clientText = new TextBlock { FontSize = 11 };
            clientText.Bind(TextBlock.TextProperty, new Binding("StrCompany"));
            UseResource(clientText, TextBlock.ForegroundProperty, "RenraTorGreyBrush");
            body.Children.Add(clientText);

            // Counts
            var counts = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions
                {
                    new ColumnDefinition(1, GridUnitType.Star),
                    new ColumnDefinition(1, GridUnitType.Star)
                },
                Margin = new Thickness(0, 8, 0, 0)
            };
            body.Children.Add(counts);

            // Column indices 0 and 1 match the two equal star columns, so STAFF and TASKS each
            // take half the card's width.
            counts.Children.Add(CreateCount("STAFF", "IntStaff", 0));
            counts.Children.Add(CreateCount("TASKS", "TotalTasks", 1));

            // Progress
            var progressPanel = new StackPanel
            {
                Spacing = 4,
                Margin = new Thickness(0, 4, 0, 0)
            };
            body.Children.Add(progressPanel);

            // The first column is a star column and the second is Auto. The label fills the
            // remaining space, and the percentage text sits at the right edge, sized to its
            // content.
            var progressHeader = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions
                {
                    new ColumnDefinition(1, GridUnitType.Star),
                    new ColumnDefinition(GridLength.Auto)
                }
            };
            progressPanel.Children.Add(progressHeader);

            var progressLabel = new TextBlock
            {
                Text = "Progress",
                FontSize = 10
            };
            Grid.SetColumn(progressLabel, 0);
            UseResource(progressLabel, TextBlock.ForegroundProperty, "RenraTorGreyBrush");
            progressHeader.Children.Add(progressLabel);

            var progressValue = new TextBlock { FontSize = 10 };
            Grid.SetColumn(progressValue, 1);
            UseResource(progressValue, TextBlock.ForegroundProperty, "RenraTorGreyBrush");
            var progressRun = new Run();
            progressRun.Bind(Run.TextProperty, new Binding("Percentage"));
            // The percentage label is built from three inlines. Only the first follows Percentage,
            // so a value of 42 reads as "42 %".
            progressValue.Inlines!.Add(progressRun);
            progressValue.Inlines.Add(" ");
            progressValue.Inlines.Add(new Run { Text = "%" });
            progressHeader.Children.Add(progressValue);

            // Maximum is 100, so Percentage is read as a percentage, and the bar fills completely at
            // 100.
            var progressBar = new ProgressBar
            {
                Maximum = 100,
                Height = 4
            };
            // The bar binds to the same Percentage path as the text run above, so the number and
            // the fill always show the same value.
            progressBar.Bind(ProgressBar.ValueProperty, new Binding("Percentage"));
            UseResource(progressBar, ProgressBar.ForegroundProperty, "RenraTorTealBrush");
            progressPanel.Children.Add(progressBar);

            return card;
        }

        /// <summary>
        /// Builds a small label above a bound value and sets the Grid column on the returned panel
        /// so the caller's grid places it. For example, ("TASKS", "TotalTasks", 1) yields a
        /// right-hand column that shows TotalTasks under the caption TASKS.
        /// </summary>
        private static StackPanel CreateCount(string label, string valuePath, int column)
        {
            var panel = new StackPanel();
            Grid.SetColumn(panel, column);

            var labelText = new TextBlock
            {
                Text = label,
                FontSize = 9,
                FontWeight = FontWeight.SemiBold
            };
            UseResource(labelText, TextBlock.ForegroundProperty, "RenraTorGreyBrush");
            panel.Children.Add(labelText);

            var valueText = new TextBlock
            {
                FontSize = 16,
                FontWeight = FontWeight.SemiBold
            };
            valueText.Bind(TextBlock.TextProperty, new Binding(valuePath));
            UseResource(valueText, TextBlock.ForegroundProperty, "RenraTorNavyBrush");
            panel.Children.Add(valueText);

            return panel;
        }

        private static void UseResource(StyledElement target, AvaloniaProperty property, string key)
        {
            // The property is bound to the resource observable for the key, resolved from the
            // target element. The value updates when the resource is found or changes, rather than
            // being read once when the card is built.
            target.Bind(property, target.GetResourceObservable(key));
        }
    }
}
