/*
 * Factory methods that build the controls a tickets page template stamps out for each item: a
 * horizontal wrap panel, a rounded tag showing the item's Name, and a check box bound to the
 * item's Name and IsSelected. Each one brackets its setup in BeginInit/EndInit. The
 * serviceProvider passed in resolves the named brush resource and the root view.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.Media.Immutable;

namespace RenraTor.Desktop.Views.Pages;

public partial class TicketsPageView : UserControl
{
	private static partial class TicketsPageXamlBuilders
	{
		public static object BuildWrapPanel(IServiceProvider serviceProvider)
		{
			WrapPanel wrapPanel = new WrapPanel();
			wrapPanel.BeginInit();
			// Template priority lets a local value or a style set on the panel override this
			// orientation.
			wrapPanel.SetValue(WrapPanel.OrientationProperty, Orientation.Horizontal, BindingPriority.Template);
			wrapPanel.EndInit();
			return wrapPanel;
		}

		public static object BuildBorderWithText(IServiceProvider serviceProvider)
		{
			Border border = new Border();
			border.BeginInit();
			// The `as` cast leaves Background null if the resource is not an IBrush.
			border.Background = new StaticResourceExtension("RenraTorNavyBrush").ProvideValue(serviceProvider) as IBrush;
			border.CornerRadius = new CornerRadius(3.0, 3.0, 3.0, 3.0);
			border.Padding = new Thickness(5.0, 1.0, 5.0, 1.0);
			border.Margin = new Thickness(0.0, 0.0, 4.0, 3.0);
			TextBlock textBlock = new TextBlock();
			textBlock.BeginInit();
			border.Child = textBlock;
			textBlock.Bind(TextBlock.TextProperty, new Binding("Name"));
			textBlock.FontSize = 10.0;
			// 0xFFFFFFFF is ARGB, meaning opaque white.
			textBlock.Foreground = new ImmutableSolidColorBrush(0xFFFFFFFFu);
			textBlock.EndInit();
			border.EndInit();
			return border;
		}

		public static object BuildCheckBox(IServiceProvider serviceProvider)
		{
			CheckBox checkBox = new CheckBox();
			checkBox.BeginInit();
			checkBox.Bind(ContentControl.ContentProperty, new Binding("Name"));
			checkBox.Margin = new Thickness(0.0, 0.0, 0.0, 2.0);
			// With OneWay, a click does not write the check state back to IsSelected.
			checkBox.Bind(ToggleButton.IsCheckedProperty, new Binding("IsSelected") { Mode = BindingMode.OneWay });
			// The cast throws if the template's root object is not a TicketsPageView.
			TicketsPageView root = (TicketsPageView)((IRootObjectProvider)serviceProvider.GetService(typeof(IRootObjectProvider))).RootObject;
			// The final false means clicks already marked handled do not reach OnAttentionClick.
			checkBox.AddHandler(Button.ClickEvent, new EventHandler<RoutedEventArgs>(root.OnAttentionClick), RoutingStrategies.Direct | RoutingStrategies.Bubble, false);
			checkBox.EndInit();
			return checkBox;
		}
	}
}
