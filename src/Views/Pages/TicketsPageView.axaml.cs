using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;

namespace RenraTor.Desktop.Views.Pages;

public partial class TicketsPageView : UserControl
{
    private static class TicketsPageXamlBuilders
    {
        public static WrapPanel BuildWrapPanelRoot()
        {
            var panel = new WrapPanel();
            // Set at template priority, so a local value assigned later still overrides this
            // orientation.
            panel.SetValue(WrapPanel.OrientationProperty, Orientation.Horizontal, BindingPriority.Template);
            return panel;
        }

        public static CheckBox BuildRightAlignedCheckBox()
        {
            var checkBox = new CheckBox();
            checkBox.Bind(ContentControl.ContentProperty, new Binding("Name"));
            // Leaves 18 units to the right and 6 below, spacing neighbours in the wrap.
            checkBox.Margin = new Thickness(0, 0, 18, 6);
            // TwoWay writes each click back to IsSelected, not just reads it.
            checkBox.Bind(ToggleButton.IsCheckedProperty, new Binding("IsSelected") { Mode = BindingMode.TwoWay });
            return checkBox;
        }

        public static TextBlock BuildEllipsizedTextBlock()
        {
            var textBlock = new TextBlock();
            textBlock.Bind(TextBlock.TextProperty, new Binding("Title"));
            // Trims only when the width is limited.
            textBlock.TextTrimming = TextTrimming.CharacterEllipsis;
            return textBlock;
        }

        public static CheckBox BuildBottomSpacedCheckBox()
        {
            var checkBox = new CheckBox();
            checkBox.Bind(ContentControl.ContentProperty, new Binding("Name"));
            checkBox.Margin = new Thickness(0, 0, 0, 2);
            checkBox.Bind(ToggleButton.IsCheckedProperty, new Binding("IsSelected") { Mode = BindingMode.TwoWay });
            return checkBox;
        }
    }
}
