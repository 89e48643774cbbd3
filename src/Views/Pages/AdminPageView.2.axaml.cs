/*
 * Builds in code the visual row for one account member in an admin list, used as an item template.
 * Each row reads the member item from its own DataContext (Initials, NameDisplay, Email,
 * RoleOptions, SelectedRole, Support, IsBusy, CanRemove, ConfirmingRemove). AdminBinding reads the
 * CanManage gate and the remove commands from the enclosing ItemsControl's DataContext. Removal
 * takes two steps: the trash button sends the member to RequestRemoveCommand, then the
 * ConfirmingRemove flag swaps in Remove and Cancel buttons, which pass the same member on.
 * MemberRowTemplate calls BuildUserRow for each item, so every row gets its own fresh control
 * tree.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Projektanker.Icons.Avalonia;
using RenraTor.Desktop.ViewModels.Pages;

namespace RenraTor.Desktop.Views.Pages
{
    public partial class AdminPageView : UserControl
    {
        /// <summary>
        /// Row template for one member of an account: avatar, name and e-mail,
        /// account type, support flag and the remove action with confirmation.
        /// </summary>
        public static readonly FuncDataTemplate<object> MemberRowTemplate =
            new FuncDataTemplate<object>((_, _) => BuildUserRow());

        /// <summary>
        /// Prefixes the path with "DataContext." and resolves it against the nearest ancestor
        /// ItemsControl, so AdminBinding("CanManage") reads ItemsControl.DataContext.CanManage
        /// instead of a property of the member. The row must be hosted inside an ItemsControl, or
        /// these bindings find no source.
        /// </summary>
        private static Binding AdminBinding(string property) =>
            new Binding($"DataContext.{property}")
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor)
                {
                    AncestorType = typeof(ItemsControl)
                }
            };

        private static void BindResource(Control control, AvaloniaProperty property, string key)
        {
            // Binding to the resource observable, rather than assigning a value once, lets the
            // brush resolve after the control joins the tree where the key is defined. It also
            // keeps the brush current if that resource later changes.
            control.Bind(property, control.GetResourceObservable(key));
        }

        private static Control BuildUserRow()
        {
            // Only the bottom edge has thickness, so the border acts as a divider between stacked
            // rows.
            var row = new Border
            {
                BorderThickness = new Thickness(0, 0, 0, 1),
                Padding = new Thickness(16, 12, 16, 12)
            };
            BindResource(row, Border.BorderBrushProperty, "RenraTorGreyLightBrush");

            // There are five columns: avatar, the name and e-mail block (the only star column,
            // which takes the leftover width), account type, support and actions. The
            // Grid.SetColumn calls below use indices 0 to 4 in that order.
            var grid = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto,Auto,Auto")
            };
            row.Child = grid;

            // Avatar with initials
            var avatar = new Border
            {
                Width = 36,
                Height = 36,
                CornerRadius = new CornerRadius(18),
                Child = new TextBlock
                {
                    [!TextBlock.TextProperty] = new Binding("Initials"),
                    FontSize = 13,
                    FontWeight = FontWeight.SemiBold,
                    Foreground = new ImmutableSolidColorBrush(Colors.White),
                    HorizontalAlignment = HorizontalAlignment.Center,
                    VerticalAlignment = VerticalAlignment.Center
                }
            };
            // With a 36×36 size and CornerRadius 18 (half the side), this background is drawn as a
            // circle behind the initials.
            BindResource(avatar, Border.BackgroundProperty, "RenraTorNavyBrush");
            Grid.SetColumn(avatar, 0);
            grid.Children.Add(avatar);

            // Name and e-mail
            var identity = new StackPanel
            {
                Margin = new Thickness(12, 0, 0, 0),
                VerticalAlignment = VerticalAlignment.Center
            };
            Grid.SetColumn(identity, 1);
            var nameText = new TextBlock
            {
                [!TextBlock.TextProperty] = new Binding("NameDisplay"),
                FontSize = 13,
                FontWeight = FontWeight.SemiBold
            };
            BindResource(nameText, TextBlock.ForegroundProperty, "RenraTorNavyBrush");
            identity.Children.Add(nameText);
            var emailText = new TextBlock
            {
                [!TextBlock.TextProperty] = new Binding("Email"),
                FontSize = 11
            };
            BindResource(emailText, TextBlock.ForegroundProperty, "RenraTorGreyBrush");
            identity.Children.Add(emailText);
            grid.Children.Add(identity);

            // Account type
            var accountTypePanel = new StackPanel
            {
                Spacing = 2,
                Margin = new Thickness(12, 0, 12, 0),
                VerticalAlignment = VerticalAlignment.Center
            };
            Grid.SetColumn(accountTypePanel, 2);
            var accountTypeLabel = new TextBlock { Text = "ACCOUNT TYPE" };
            accountTypeLabel.Classes.Add("field-label");
            accountTypePanel.Children.Add(accountTypeLabel);
            // The options come from the member's own RoleOptions and are shown by each option's
            // Label. The choice is written back to the member's SelectedRole through the TwoWay
            // binding. The combo is usable only while the admin-level CanManage is true.
            var accountTypeCombo = new ComboBox
            {
                Width = 170,
                [!ItemsControl.ItemsSourceProperty] = new Binding("RoleOptions"),
                [!ComboBox.SelectedItemProperty] = new Binding("SelectedRole") { Mode = BindingMode.TwoWay },
                DisplayMemberBinding = new Binding("Label"),
                [!InputElement.IsEnabledProperty] = AdminBinding("CanManage")
            };
            accountTypePanel.Children.Add(accountTypeCombo);
            grid.Children.Add(accountTypePanel);

            // Support flag
            var supportPanel = new StackPanel
            {
                Spacing = 2,
                Margin = new Thickness(12, 0, 12, 0),
                VerticalAlignment = VerticalAlignment.Center
            };
            Grid.SetColumn(supportPanel, 3);
            var supportLabel = new TextBlock { Text = "SUPPORT" };
            supportLabel.Classes.Add("field-label");
            supportPanel.Children.Add(supportLabel);
            // Writes straight back to the member's Support; gated by CanManage like the account
            // type.
            var supportSwitch = new ToggleSwitch
            {
                [!ToggleSwitch.IsCheckedProperty] = new Binding("Support") { Mode = BindingMode.TwoWay },
                OnContent = "Yes",
                OffContent = "No",
                [!InputElement.IsEnabledProperty] = AdminBinding("CanManage")
            };
            supportPanel.Children.Add(supportSwitch);
            grid.Children.Add(supportPanel);

            // Busy indicator and remove actions
            var actions = new Panel
            {
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(12, 0, 0, 0)
            };
            Grid.SetColumn(actions, 4);

            // The progress bar and both remove controls share a plain Panel, so they overlap in
            // the same cell. Only their visibility bindings decide what shows, and IsBusy drives
            // the bar on its own.
            actions.Children.Add(new ProgressBar
            {
                [!Visual.IsVisibleProperty] = new Binding("IsBusy"),
                IsIndeterminate = true,
                Width = 60,
                Height = 3
            });

            // The "!" in the path negates ConfirmingRemove, which hides this button while
            // confirmation is pending. The empty Binding passes the member item itself as the
            // command parameter. BoolConverters.And enables the button only when the member's
            // CanRemove and the admin's CanManage are both true.
            var removeButton = new Button
            {
                [!Visual.IsVisibleProperty] = new Binding("!ConfirmingRemove"),
                [!Button.CommandProperty] = AdminBinding("RequestRemoveCommand"),
                [!Button.CommandParameterProperty] = new Binding(),
                [!InputElement.IsEnabledProperty] = new MultiBinding
                {
                    Converter = BoolConverters.And,
                    Bindings =
                    {
                        new Binding("CanRemove"),
                        AdminBinding("CanManage")
                    }
                },
                Content = new Icon { Value = "mdi-trash-can-outline", FontSize = 16 }
            };
            removeButton.Classes.Add("iconbtn");
            ToolTip.SetTip(removeButton, "Remove from account");
            actions.Children.Add(removeButton);

            // Bound to the same flag without negation, so at any moment this panel or the trash
            // button is visible, never both.
            var confirmPanel = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Spacing = 6,
                [!Visual.IsVisibleProperty] = new Binding("ConfirmingRemove")
            };
            confirmPanel.Children.Add(new TextBlock
            {
                Text = "Remove?",
                VerticalAlignment = VerticalAlignment.Center,
                FontSize = 12,
                Foreground = new ImmutableSolidColorBrush(Color.FromUInt32(0xFFB73127))
            });
            // Passes the same member to ConfirmRemoveCommand. No CanManage gate is applied here;
            // this button is reachable only after the gated trash button has started confirmation.
            var confirmButton = new Button
            {
                Content = "Remove",
                Padding = new Thickness(10, 4, 10, 4),
                [!Button.CommandProperty] = AdminBinding("ConfirmRemoveCommand"),
                [!Button.CommandParameterProperty] = new Binding()
            };
            confirmButton.Classes.Add("primary");
            confirmPanel.Children.Add(confirmButton);
            // Cancel hands the member to CancelRemoveCommand. Clearing ConfirmingRemove is what
            // brings the trash button back.
            var cancelButton = new Button
            {
                Content = "Cancel",
                Padding = new Thickness(10, 4, 10, 4),
                [!Button.CommandProperty] = AdminBinding("CancelRemoveCommand"),
                [!Button.CommandParameterProperty] = new Binding()
            };
            cancelButton.Classes.Add("ghost");
            confirmPanel.Children.Add(cancelButton);
            actions.Children.Add(confirmPanel);

            grid.Children.Add(actions);

            // The outer Border is the template's root. Every bound control above is its descendant
            // and inherits the member as DataContext.
            return row;
        }
    }
}
