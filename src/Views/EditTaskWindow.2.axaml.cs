/*
 * Builds two item views in code for a task-editing window: a horizontal pair of text lines, and a
 * bordered card with an avatar, a title, a subtitle, a leader badge and a remove button. Text and
 * visibility values bind through CreateMemberBinding to properties of each view's inherited
 * DataContext, so the views show nothing until a host sets that context. Brushes come from
 * BindResource, which follows named resources instead of copying them. The remove button takes its
 * command from the nearest ItemsControl's EditTaskViewModel and passes its own item as the
 * parameter.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data.Core;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindings;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Projektanker.Icons.Avalonia;
using RenraTor.Desktop.ViewModels;

namespace RenraTor.Desktop.Views;

public partial class EditTaskWindow : Window
{
    private partial class XamlViewBuilders
    {
        /// <summary>
        /// Returns a StackPanel with two TextBlocks bound to the current item; the second is
        /// smaller and grey.
        /// </summary>
        public static object? BuildStackPanelView(IServiceProvider? serviceProvider)
        {
            var panel = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Spacing = 8d
            };

            var primaryText = new TextBlock();
            panel.Children.Add(primaryText);
            // The single-step path uses an INotifyPropertyChanged accessor, so the text refreshes
            // when the item raises PropertyChanged for that property.
            primaryText.Bind(TextBlock.TextProperty, CreateMemberBinding(CompiledAvaloniaXaml.XamlIlHelpers.fhl()));
            primaryText.FontSize = 12d;

            var secondaryText = new TextBlock();
            panel.Children.Add(secondaryText);
            secondaryText.Bind(TextBlock.TextProperty, CreateMemberBinding(CompiledAvaloniaXaml.XamlIlHelpers.fkw()));
            secondaryText.FontSize = 11d;
            // The resource observable resolves the key again when the control joins the tree or
            // resources change, so the brush is not fixed when the view is built.
            BindResource(secondaryText, TextBlock.ForegroundProperty, "RenraTorGreyBrush");

            return panel;
        }

        public static object? BuildBorderView(IServiceProvider? serviceProvider)
        {
            // The white background is fixed, while the border brush follows a resource.
            var card = new Border
            {
                Background = new ImmutableSolidColorBrush(Colors.White)
            };
            BindResource(card, Border.BorderBrushProperty, "RenraTorGreyLightBrush");
            card.BorderThickness = new Thickness(1d);
            card.CornerRadius = new CornerRadius(6d);
            card.Padding = new Thickness(12d, 8d, 12d, 8d);
            card.Margin = new Thickness(0d, 0d, 0d, 6d);

            // The avatar, badge and button columns size to their content, and the star column
            // gives the details all remaining width.
            var grid = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto,Auto")
            };
            card.Child = grid;

            var avatar = new Border();
            grid.Children.Add(avatar);
            Grid.SetColumn(avatar, 0);
            BindResource(avatar, Border.BackgroundProperty, "RenraTorNavyBrush");
            avatar.Width = 32d;
            avatar.Height = 32d;
            // A corner radius of half the 32-pixel size turns the square into a circle.
            avatar.CornerRadius = new CornerRadius(16d);

            var avatarText = new TextBlock();
            avatar.Child = avatarText;
            avatarText.Bind(TextBlock.TextProperty, CreateMemberBinding(CompiledAvaloniaXaml.XamlIlHelpers.flf()));
            avatarText.FontSize = 11d;
            avatarText.FontWeight = FontWeight.SemiBold;
            avatarText.Foreground = new ImmutableSolidColorBrush(Colors.White);
            avatarText.HorizontalAlignment = HorizontalAlignment.Center;
            avatarText.VerticalAlignment = VerticalAlignment.Center;

            var details = new StackPanel();
            grid.Children.Add(details);
            Grid.SetColumn(details, 1);
            details.Margin = new Thickness(10d, 0d, 0d, 0d);
            details.VerticalAlignment = VerticalAlignment.Center;

            var titleText = new TextBlock();
            details.Children.Add(titleText);
            titleText.Bind(TextBlock.TextProperty, CreateMemberBinding(CompiledAvaloniaXaml.XamlIlHelpers.flh()));
            titleText.FontSize = 13d;
            titleText.FontWeight = FontWeight.SemiBold;
            BindResource(titleText, TextBlock.ForegroundProperty, "RenraTorNavyBrush");

            var subtitleText = new TextBlock();
            details.Children.Add(subtitleText);
            subtitleText.Bind(TextBlock.TextProperty, CreateMemberBinding(CompiledAvaloniaXaml.XamlIlHelpers.flk()));
            subtitleText.FontSize = 11d;
            BindResource(subtitleText, TextBlock.ForegroundProperty, "RenraTorGreyBrush");

            var leaderBadge = new Border();
            grid.Children.Add(leaderBadge);
            Grid.SetColumn(leaderBadge, 2);
            // The badge shows only when the bound value is true, and its Auto column collapses to
            // zero width while it is hidden.
            leaderBadge.Bind(Visual.IsVisibleProperty, CreateMemberBinding(CompiledAvaloniaXaml.XamlIlHelpers.fln()));
            BindResource(leaderBadge, Border.BackgroundProperty, "RenraTorTealBrush");
            leaderBadge.CornerRadius = new CornerRadius(3d);
            leaderBadge.Padding = new Thickness(6d, 2d, 6d, 2d);
            leaderBadge.Margin = new Thickness(0d, 0d, 6d, 0d);
            leaderBadge.VerticalAlignment = VerticalAlignment.Center;

            leaderBadge.Child = new TextBlock
            {
                Text = "LEADER",
                FontSize = 9d,
                FontWeight = FontWeight.SemiBold,
                Foreground = new ImmutableSolidColorBrush(Colors.White)
            };

            var removeButton = new Button();
            grid.Children.Add(removeButton);
            Grid.SetColumn(removeButton, 3);
            removeButton.Classes.Add("iconbtn");
            removeButton.VerticalAlignment = VerticalAlignment.Center;

            // The card's DataContext is the item, so the path climbs to the nearest ItemsControl
            // ancestor (index 0), reads its DataContext, casts it to EditTaskViewModel and takes
            // the command property from there.
            var commandPath = new CompiledBindingPathBuilder(1)
                .Ancestor(typeof(ItemsControl), 0)
                .Property(StyledElement.DataContextProperty, PropertyInfoAccessorFactory.CreateAvaloniaPropertyAccessor)
                .TypeCast<EditTaskViewModel>()
                .Property(CompiledAvaloniaXaml.XamlIlHelpers.flp(), PropertyInfoAccessorFactory.CreateInpcPropertyAccessor)
                .Build();
            removeButton.Bind(Button.CommandProperty, new CompiledBindingExtension(commandPath));
            // A binding with no path binds to the DataContext itself, so the command receives the
            // item this card shows.
            removeButton.Bind(Button.CommandParameterProperty, new CompiledBindingExtension());
            ToolTip.SetTip(removeButton, "Remove from task");

            var closeIcon = new Icon();
            removeButton.Content = closeIcon;
            closeIcon.Value = "mdi-close";
            closeIcon.FontSize = 14d;
            BindResource(closeIcon, Avalonia.Controls.Primitives.TemplatedControl.ForegroundProperty, "RenraTorGreyBrush");

            return card;
        }

        /// <summary>
        /// Wraps one property in a one-step compiled binding that starts from the target's
        /// DataContext.
        /// </summary>
        private static CompiledBindingExtension CreateMemberBinding(IPropertyInfo property)
        {
            return new CompiledBindingExtension(
                new CompiledBindingPathBuilder(1)
                    .Property(property, PropertyInfoAccessorFactory.CreateInpcPropertyAccessor)
                    .Build());
        }

        /// <summary>
        /// Binds the property to the resource observable rather than a single lookup, so later
        /// changes to the resource reach the control.
        /// </summary>
        private static void BindResource(Control control, AvaloniaProperty property, string key)
        {
            control.Bind(property, control.GetResourceObservable(key));
        }
    }
}
