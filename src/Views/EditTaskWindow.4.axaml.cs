/*
 * Builds in code the visual row shown for one file attachment in the task editor: a white bordered
 * card holding a file icon, the file's name and size, and download and delete buttons. The name
 * and size bind to the row's own data context, the attachment. The buttons reach through
 * EditorBinding to the DataContext of the enclosing ItemsControl for their commands and enabled
 * state, and pass the attachment itself as the command parameter.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using Projektanker.Icons.Avalonia;

namespace RenraTor.Desktop.Views
{
    public partial class EditTaskWindow : Window
    {
        /// <summary>
        /// Inside an item row the DataContext is the attachment, so this prefixes the path with
        /// DataContext and resolves it against the nearest ItemsControl ancestor, reaching the
        /// list's owner instead of the item.
        /// </summary>
        private static Binding EditorBinding(string path) =>
            new Binding("DataContext." + path)
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor)
                {
                    AncestorType = typeof(ItemsControl)
                }
            };

        /// <summary>
        /// Each call returns a new, unshared control tree, so it can serve as the per-item template
        /// of an ItemsControl bound to attachments.
        /// </summary>
        private Control BuildAttachmentItem()
        {
            // The star column gives the text block all leftover width, so a long name trims with
            // an ellipsis instead of pushing the two Auto button columns out of view.
            var grid = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto,Auto")
            };

            var fileIcon = new Icon
            {
                Value = "mdi-file-outline",
                FontSize = 20,
                Foreground = this.FindResource("RenraTorTealBrush") as IBrush,
                VerticalAlignment = VerticalAlignment.Center
            };
            Grid.SetColumn(fileIcon, 0);
            grid.Children.Add(fileIcon);

            var info = new StackPanel
            {
                Margin = new Thickness(12, 0, 0, 0),
                VerticalAlignment = VerticalAlignment.Center
            };
            Grid.SetColumn(info, 1);

            var name = new TextBlock
            {
                FontSize = 13,
                FontWeight = FontWeight.SemiBold,
                Foreground = this.FindResource("RenraTorNavyBrush") as IBrush,
                TextTrimming = TextTrimming.CharacterEllipsis
            };
            name.Bind(TextBlock.TextProperty, new Binding("FileName"));
            info.Children.Add(name);

            var size = new TextBlock
            {
                FontSize = 11,
                Foreground = this.FindResource("RenraTorGreyBrush") as IBrush
            };
            size.Bind(TextBlock.TextProperty, new Binding("SizeText"));
            info.Children.Add(size);

            grid.Children.Add(info);

            var download = new Button
            {
                VerticalAlignment = VerticalAlignment.Center,
                Content = new Icon
                {
                    Value = "mdi-download",
                    FontSize = 16,
                    Foreground = this.FindResource("RenraTorTealBrush") as IBrush
                }
            };
            download.Classes.Add("iconbtn");
            Grid.SetColumn(download, 2);
            download.Bind(Button.CommandProperty, EditorBinding("DownloadAttachmentCommand"));
            // An empty Binding yields the current DataContext itself, so the command receives the
            // attachment this row shows.
            download.Bind(Button.CommandParameterProperty, new Binding());
            // Both buttons go disabled together whenever the editor reports it is busy.
            download.Bind(InputElement.IsEnabledProperty, EditorBinding("IsNotBusy"));
            ToolTip.SetTip(download, "Download…");
            grid.Children.Add(download);

            var delete = new Button
            {
                VerticalAlignment = VerticalAlignment.Center,
                Content = new Icon
                {
                    Value = "mdi-trash-can-outline",
                    FontSize = 16,
                    Foreground = this.FindResource("RenraTorGreyBrush") as IBrush
                }
            };
            delete.Classes.Add("iconbtn");
            Grid.SetColumn(delete, 3);
            delete.Bind(Button.CommandProperty, EditorBinding("DeleteAttachmentCommand"));
            delete.Bind(Button.CommandParameterProperty, new Binding());
            delete.Bind(InputElement.IsEnabledProperty, EditorBinding("IsNotBusy"));
            ToolTip.SetTip(delete, "Delete file");
            grid.Children.Add(delete);

            // The bottom margin of 6 spaces consecutive rows apart.
            return new Border
            {
                Background = Brushes.White,
                BorderBrush = this.FindResource("RenraTorGreyLightBrush") as IBrush,
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(6),
                Padding = new Thickness(12, 10, 12, 10),
                Margin = new Thickness(0, 0, 0, 6),
                Child = grid
            };
        }
    }
}
