/*
 * Builds the controls for two kinds of entries in the task editing window. Build_3 returns a
 * horizontal row of two bound text blocks, and Build_4 returns a bordered card with a round badge,
 * a title and detail stack, and a remove button. Each text binding comes from PropertyBinding,
 * which reads one property of the control's data context. Named brushes are resolved through
 * SetResource, using the service provider handed to each builder. The remove button instead climbs
 * to the enclosing ItemsControl to reach an EditTaskViewModel command, and passes its own item as
 * the parameter.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Data.Core;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindings;
using Avalonia.Media;
using RenraTor.Desktop.ViewModels;

namespace RenraTor.Desktop.Views;

public partial class EditTaskWindow : Window
{
    private partial class XamlClosure_4
    {
        /// <summary>
        /// Creates a new panel on each call, so each entry gets its own controls; the first text is
        /// 12 point, and the second is 11 point and greyed.
        /// </summary>
        public static object Build_3(IServiceProvider services)
        {
            var panel = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Spacing = 8
            };

            var primaryText = new TextBlock();
            panel.Children.Add(primaryText);
            primaryText.Bind(TextBlock.TextProperty, PropertyBinding(CompiledAvaloniaXaml.XamlIlHelpers.fmb()));
            primaryText.FontSize = 12;

            var secondaryText = new TextBlock();
            panel.Children.Add(secondaryText);
            secondaryText.Bind(TextBlock.TextProperty, PropertyBinding(CompiledAvaloniaXaml.XamlIlHelpers.fme()));
            secondaryText.FontSize = 11;
            // The brush is resolved once, when this line runs, so it is fixed for this control
            // from then on.
            SetResource(secondaryText, TextBlock.ForegroundProperty, "RenraTorGreyBrush", services);

            return panel;
        }

        public static object Build_4(IServiceProvider services)
        {
            var card = new Border
            {
                Background = Brushes.White,
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(6),
                Padding = new Thickness(12, 8, 12, 8),
                Margin = new Thickness(0, 0, 0, 6)
            };
            SetResource(card, Border.BorderBrushProperty, "RenraTorGreyLightBrush", services);

            // The badge and button columns are Auto, sized to their content, and the star column
            // gives the details all remaining width, so a long title narrows the details rather
            // than pushing the button out.
            var grid = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions
                {
                    new ColumnDefinition(GridLength.Auto),
                    new ColumnDefinition(new GridLength(1, GridUnitType.Star)),
                    new ColumnDefinition(GridLength.Auto)
                }
            };
            card.Child = grid;

            var badge = new Border();
            grid.Children.Add(badge);
            Grid.SetColumn(badge, 0);
            SetResource(badge, Border.BackgroundProperty, "RenraTorOrangeBrush", services);
            badge.Width = 32;
            badge.Height = 32;
            // A radius of 16 on a 32 by 32 border is half of each side, which rounds the badge
            // into a circle.
            badge.CornerRadius = new CornerRadius(16);

            var badgeText = new TextBlock();
            badge.Child = badgeText;
            badgeText.Bind(TextBlock.TextProperty, PropertyBinding(CompiledAvaloniaXaml.XamlIlHelpers.flf()));
            badgeText.FontSize = 11;
            badgeText.FontWeight = FontWeight.SemiBold;
            badgeText.Foreground = Brushes.White;
            badgeText.HorizontalAlignment = HorizontalAlignment.Center;
            badgeText.VerticalAlignment = VerticalAlignment.Center;

            var details = new StackPanel();
            grid.Children.Add(details);
            Grid.SetColumn(details, 1);
            details.Margin = new Thickness(10, 0, 0, 0);
            details.VerticalAlignment = VerticalAlignment.Center;

            var titleText = new TextBlock();
            details.Children.Add(titleText);
            titleText.Bind(TextBlock.TextProperty, PropertyBinding(CompiledAvaloniaXaml.XamlIlHelpers.flh()));
            titleText.FontSize = 13;
            titleText.FontWeight = FontWeight.SemiBold;
            SetResource(titleText, TextBlock.ForegroundProperty, "RenraTorNavyBrush", services);

            var detailText = new TextBlock();
            details.Children.Add(detailText);
            detailText.Bind(TextBlock.TextProperty, PropertyBinding(CompiledAvaloniaXaml.XamlIlHelpers.flk()));
            detailText.FontSize = 11;
            SetResource(detailText, TextBlock.ForegroundProperty, "RenraTorGreyBrush", services);

            var removeButton = new Button();
            grid.Children.Add(removeButton);
            Grid.SetColumn(removeButton, 2);
            removeButton.Classes.Add("iconbtn");
            removeButton.VerticalAlignment = VerticalAlignment.Center;
            // This card's data context is its item, not the view model, so the path climbs to the
            // nearest ItemsControl ancestor (index 0), reads that control's DataContext as an
            // Avalonia property, casts it to EditTaskViewModel, and then reads the command
            // property with change notification.
            removeButton.Bind(Button.CommandProperty, new CompiledBindingExtension(
                new CompiledBindingPathBuilder(1)
                    .Ancestor(typeof(ItemsControl), 0)
                    .Property((IPropertyInfo)StyledElement.DataContextProperty, PropertyInfoAccessorFactory.CreateAvaloniaPropertyAccessor)
                    .TypeCast<EditTaskViewModel>()
                    .Property(CompiledAvaloniaXaml.XamlIlHelpers.fmk(), PropertyInfoAccessorFactory.CreateInpcPropertyAccessor)
                    .Build()));
            // An empty Binding passes the card's own data context, the item it shows, as the
            // command parameter, so the shared command can tell which entry to remove.
            removeButton.Bind(Button.CommandParameterProperty, new Binding());
            ToolTip.SetTip(removeButton, "Remove from task");

            var closeIcon = new Projektanker.Icons.Avalonia.Icon();
            removeButton.Content = closeIcon;
            closeIcon.Value = "mdi-close";
            closeIcon.FontSize = 14;
            SetResource(closeIcon, Projektanker.Icons.Avalonia.Icon.ForegroundProperty, "RenraTorGreyBrush", services);

            return card;
        }

        /// <summary>
        /// Builds a path with one step, starting at the target's data context and reading the given
        /// property through change notification, so the bound text follows updates to that
        /// property.
        /// </summary>
        private static CompiledBindingExtension PropertyBinding(IPropertyInfo property)
        {
            return new CompiledBindingExtension(
                new CompiledBindingPathBuilder(1)
                    .Property(property, PropertyInfoAccessorFactory.CreateInpcPropertyAccessor)
                    .Build());
        }

        /// <summary>
        /// Uses the caller's service provider to resolve the key, then stores the result as a local
        /// value on the target property.
        /// </summary>
        private static void SetResource(AvaloniaObject target, AvaloniaProperty property, string key, IServiceProvider services)
        {
            var value = new StaticResourceExtension(key).ProvideValue(services);
            target.SetValue(property, value);
        }
    }
}
