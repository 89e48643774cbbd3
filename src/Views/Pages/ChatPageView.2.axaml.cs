/*
 * Builds, in code, a chat header row: a 30-pixel rounded badge showing the bound Initials, and
 * beside it the bound DisplayName trimmed with an ellipsis. The bindings give only paths, so they
 * resolve against the DataContext the returned grid inherits. The badge fill and title colour both
 * come from one brush lookup.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Threading;

namespace RenraTor.Desktop.Views.Pages;

public sealed partial class ChatPageView : UserControl
{
    private class PageLayoutBuilder
    {
        private const string NavyBrushKey = "RenraTorNavyBrush";

        public static object BuildVisualTree(IServiceProvider services)
        {
            // The Auto column fits the badge plus its 10-pixel right margin, and the star column
            // gives the title the remaining width, so long names get trimmed rather than widening
            // the row.
            var grid = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions
                {
                    new ColumnDefinition(GridLength.Auto),
                    new ColumnDefinition(1d, GridUnitType.Star)
                }
            };

            var badge = new Border
            {
                Width = 30d,
                Height = 30d,
                CornerRadius = new CornerRadius(6d),
                Margin = new Thickness(0d, 0d, 10d, 0d)
            };
            Grid.SetColumn(badge, 0);
            // If the lookup finds nothing or a value that is not a brush, the cast gives null and
            // the badge has no background.
            badge.Background = FindNavyBrush(services) as IBrush;

            var initials = new TextBlock
            {
                Foreground = Brushes.White,
                FontWeight = FontWeight.SemiBold,
                FontSize = 13d,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center
            };
            initials.Bind(TextBlock.TextProperty, new Binding("Initials"));
            badge.Child = initials;
            grid.Children.Add(badge);

            var title = new TextBlock
            {
                FontSize = 13d,
                FontWeight = FontWeight.SemiBold,
                VerticalAlignment = VerticalAlignment.Center,
                TextTrimming = TextTrimming.CharacterEllipsis
            };
            Grid.SetColumn(title, 1);
            title.Bind(TextBlock.TextProperty, new Binding("DisplayName"));
            title.Foreground = FindNavyBrush(services) as IBrush;
            grid.Children.Add(title);

            return grid;
        }

        /// <summary>
        /// Resources on the ChatPageView root win over application resources. With a null provider,
        /// no such root, or the key missing everywhere, this returns null.
        /// </summary>
        private static object? FindNavyBrush(IServiceProvider? services)
        {
            var rootProvider = services?.GetService(typeof(IRootObjectProvider)) as IRootObjectProvider;
            if (rootProvider?.RootObject is ChatPageView root
                && root.TryFindResource(NavyBrushKey, out var value))
            {
                return value;
            }

            return Application.Current?.FindResource(NavyBrushKey);
        }
    }
}
