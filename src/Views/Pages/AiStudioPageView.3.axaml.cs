/*
 * Builds in code one row of a list: an editable name, grey summary and detail lines, an "AI" check
 * box, and Save and Remove buttons, laid out in a four-column grid under a bottom border. The text
 * and check box bind to the row's own data context, which is the item it shows. The buttons take
 * their commands from the data context of the nearest enclosing ItemsControl and pass that item as
 * the command parameter.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Immutable;

namespace RenraTor.Desktop.Views.Pages;

public partial class AiStudioPageView : UserControl
{
    private partial class AiStudioPageBuilder
    {
        public static object BuildView2(IServiceProvider serviceProvider)
        {
            var border = new Border
            {
                Padding = new Thickness(14, 10, 14, 10),
                BorderThickness = new Thickness(0, 0, 0, 1),
                BorderBrush = new ImmutableSolidColorBrush(0xFFE5E7EBu)
            };

            var grid = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("*,Auto,Auto,Auto")
            };
            border.Child = grid;

            var textPanel = new StackPanel { Spacing = 2 };
            Grid.SetColumn(textPanel, 0);
            grid.Children.Add(textPanel);

            var nameBox = new TextBox
            {
                FontWeight = FontWeight.SemiBold,
                BorderThickness = new Thickness(0)
            };
            // TwoWay, so typing in the borderless box writes straight back to the item's Name.
            nameBox.Bind(TextBox.TextProperty, new Binding("Name") { Mode = BindingMode.TwoWay });
            textPanel.Children.Add(nameBox);

            var summaryText = new TextBlock { FontSize = 11 };
            // Bound as a resource observable rather than looked up once, so the text follows later
            // changes to RenraTorGreyBrush.
            summaryText.Bind(TextBlock.ForegroundProperty, summaryText.GetResourceObservable("RenraTorGreyBrush"));
            summaryText.Bind(TextBlock.TextProperty, new Binding("Summary"));
            textPanel.Children.Add(summaryText);

            var detailText = new TextBlock { FontSize = 10 };
            detailText.Bind(TextBlock.ForegroundProperty, detailText.GetResourceObservable("RenraTorGreyBrush"));
            detailText.Bind(TextBlock.TextProperty, new Binding("Details"));
            textPanel.Children.Add(detailText);

            var aiCheckBox = new CheckBox
            {
                Content = "AI",
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(8, 0, 8, 0)
            };
            Grid.SetColumn(aiCheckBox, 1);
            // TwoWay lets the check box both show and change the item's UseAi value.
            aiCheckBox.Bind(CheckBox.IsCheckedProperty, new Binding("UseAi") { Mode = BindingMode.TwoWay });
            grid.Children.Add(aiCheckBox);

            var saveButton = new Button
            {
                Content = "Save",
                Padding = new Thickness(8, 4, 8, 4),
                FontSize = 11,
                Margin = new Thickness(0, 0, 6, 0)
            };
            Grid.SetColumn(saveButton, 2);
            saveButton.Bind(Button.CommandProperty, PageCommand("SaveMediaCommand"));
            // An empty Binding passes the row's whole DataContext, so the shared page command
            // learns which item to save.
            saveButton.Bind(Button.CommandParameterProperty, new Binding());
            grid.Children.Add(saveButton);

            var removeButton = new Button
            {
                Content = "Remove",
                Padding = new Thickness(8, 4, 8, 4),
                FontSize = 11
            };
            Grid.SetColumn(removeButton, 3);
            removeButton.Bind(Button.CommandProperty, PageCommand("RemoveMediaCommand"));
            removeButton.Bind(Button.CommandParameterProperty, new Binding());
            grid.Children.Add(removeButton);

            return border;
        }

        /// <summary>
        /// The commands live on the list's owner rather than on each item, so the binding walks up
        /// to the first ItemsControl ancestor and reads from its DataContext; "SaveMediaCommand"
        /// becomes the path "DataContext.SaveMediaCommand". Outside an ItemsControl, this binding
        /// has no source to resolve.
        /// </summary>
        private static Binding PageCommand(string commandName)
        {
            return new Binding("DataContext." + commandName)
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor)
                {
                    AncestorType = typeof(ItemsControl)
                }
            };
        }
    }
}
