/*
 * Supplies the chat page's template for rows offering people to add to a space, and keeps the
 * thread scrolled to its newest message. Each row shows the item's FullName and an add button that
 * reaches the page's view model through the enclosing UserControl. The constructor builds the
 * layout, then follows DataContext changes so only the current ChatPageViewModel's scroll requests
 * reach ScrollChatToBottom.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Threading;
using Projektanker.Icons.Avalonia;
using RenraTor.Desktop.Models;
using RenraTor.Desktop.ViewModels.Pages;

namespace RenraTor.Desktop.Views.Pages
{
    public partial class ChatPageView : UserControl
    {
        /// <summary>
        /// Both factory arguments are ignored, so every row gets the same two-column grid: the name
        /// takes the remaining width and is cut with an ellipsis, while the button keeps its
        /// natural size.
        /// </summary>
        private static readonly IDataTemplate AddToSpaceItemTemplate = new FuncDataTemplate<object>((_, _) =>
        {
            var grid = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("*,Auto"),
                Margin = new Thickness(4, 5, 4, 5)
            };

            var title = new TextBlock
            {
                FontSize = 12,
                Foreground = Application.Current?.FindResource("RenraTorNavyBrush") as IBrush,
                VerticalAlignment = VerticalAlignment.Center,
                TextTrimming = TextTrimming.CharacterEllipsis
            };
            Grid.SetColumn(title, 0);
            title.Bind(TextBlock.TextProperty, new Binding("FullName"));
            grid.Children.Add(title);

            var addButton = new Button();
            Grid.SetColumn(addButton, 1);
            addButton.Classes.Add("iconbtn");
            // The button is disabled while the page's view model reports IsSending, found through the
            // nearest UserControl ancestor rather than the row's own data context.
            addButton.Bind(InputElement.IsEnabledProperty, new Binding("DataContext.IsSending")
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(UserControl) },
                Converter = BoolConverters.Not
            });
            ToolTip.SetTip(addButton, "Add to space");
            // The command is resolved on the page's view model, so one command serves every row.
            addButton.Bind(Button.CommandProperty, new Binding("DataContext.AddMemberCommand")
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(UserControl) }
            });
            // An empty Binding passes the row's own item as the parameter, which tells the shared
            // command which entry to add.
            addButton.Bind(Button.CommandParameterProperty, new Binding());
            addButton.Content = new Icon
            {
                Value = "mdi-account-plus-outline",
                FontSize = 14,
                Foreground = Application.Current?.FindResource("RenraTorTealBrush") as IBrush
            };
            grid.Children.Add(addButton);

            return grid;
        });

        public ChatPageView()
        {
            BuildLayout();
            // The previous view model's handler is removed first, so each request scrolls once and
            // an old view model no longer reaches this view.
            DataContextChanged += (_, _) =>
            {
                if (_wired is not null) _wired.ScrollToEndRequested -= ScrollChatToBottom;
                _wired = DataContext as ChatPageViewModel;
                if (_wired is not null) _wired.ScrollToEndRequested += ScrollChatToBottom;
            };
        }

        /// <summary>
        /// Holds the view model this view is subscribed to, so the handler can be detached later;
        /// it is null when DataContext is not a ChatPageViewModel.
        /// </summary>
        private ChatPageViewModel? _wired;

        /// <summary>
        /// Scrolls the thread to its newest message once layout has taken in the change.
        /// </summary>
        private void ScrollChatToBottom(object? sender, EventArgs e) =>
            Dispatcher.UIThread.Post(() => this.FindControl<ScrollViewer>("ThreadScroll")?.ScrollToEnd(), DispatcherPriority.Background);

    }
}
