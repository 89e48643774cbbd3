/*
 * Builds the chat page's visual tree entirely in code as a three-column grid: the space list, the
 * message thread with its composer, and the member panel. Visibility, enablement, text, selection
 * and commands on these controls come from bindings whose paths resolve against the view's
 * DataContext, so the view model drives state and no event handlers are attached here. Alternative
 * views share a single grid cell and are switched by complementary bindings such as IsRenaming and
 * !IsRenaming. BuildLayout creates a name scope, passes it to the thread builder so the scroller
 * and composer can be registered by name, and only then attaches and completes it.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Styling;
using Projektanker.Icons.Avalonia;
using RenraTor.Desktop.Models.Portal;
using RenraTor.Desktop.ViewModels.Pages;

namespace RenraTor.Desktop.Views.Pages;

public partial class ChatPageView : UserControl
{
    /// <summary>
    /// Replaces the control's Content with a fresh root grid and installs a new name scope on this
    /// view; calling it again would discard the previous tree and scope.
    /// </summary>
    private void BuildLayout()
    {
        // Created before the builders run so BuildThread can register named controls into it; it
        // only becomes the view's scope at the end of this method.
        var nameScope = new NameScope();

        // Fixed widths of 260 and 270 for the side panels; the thread takes the remaining space in
        // column 1. Each builder places its own returned control with Grid.SetColumn, so the order
        // of Add calls does not decide the column.
        var root = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("260,*,270"),
            Margin = new Thickness(24)
        };
        Content = root;

        root.Children.Add(BuildRoomList());
        root.Children.Add(BuildThread(nameScope));
        root.Children.Add(BuildMembersPanel());

        // Attach, then Complete: completing the scope closes it to further registrations, so any
        // named control must be registered by BuildThread before this point.
        NameScope.SetNameScope(this, nameScope);
        nameScope.Complete();
    }

    /// <summary>
    /// Returns null when there is no running application or the resource is not a brush (a missing
    /// key included); controls given null keep their default brush instead of failing.
    /// </summary>
    private static IBrush? Resource(string key) =>
        Application.Current?.FindResource(key) as IBrush;

    private static Icon CreateIcon(string value, double size, IBrush? foreground) =>
        new Icon { Value = value, FontSize = size, Foreground = foreground };

    /// <summary>
    /// The "iconbtn" class lets application styles pick these buttons out; the tip string is also
    /// the button's only textual label, since its content is just an icon.
    /// </summary>
    private static Button CreateIconButton(string icon, double size, IBrush? foreground, string tip)
    {
        var button = new Button { Content = CreateIcon(icon, size, foreground) };
        button.Classes.Add("iconbtn");
        ToolTip.SetTip(button, tip);
        return button;
    }

    /// <summary>
    /// Column 0 card: header row, collapsible create form, loading bar, and the list area that
    /// fills the remaining height.
    /// </summary>
    private Control BuildRoomList()
    {
        var card = new Border
        {
            Padding = new Thickness(0),
            Margin = new Thickness(0, 0, 16, 0)
        };
        card.Classes.Add("card");
        Grid.SetColumn(card, 0);

        // The three Auto rows take no height when their content is hidden, so the list moves up
        // whenever the form or loading bar is not visible.
        var grid = new Grid { RowDefinitions = new RowDefinitions("Auto,Auto,Auto,*") };
        card.Child = grid;

        // Header with refresh and create buttons
        var header = new Border
        {
            BorderBrush = Resource("RenraTorGreyLightBrush"),
            BorderThickness = new Thickness(0, 0, 0, 1),
            Padding = new Thickness(12, 10)
        };
        Grid.SetRow(header, 0);
        grid.Children.Add(header);

        // The title takes the spare width in column 0, pushing the refresh and create buttons to
        // the right edge.
        var headerGrid = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto,Auto") };
        header.Child = headerGrid;

        var title = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 6,
            VerticalAlignment = VerticalAlignment.Center
        };
        Grid.SetColumn(title, 0);
        title.Children.Add(CreateIcon("mdi-account-group-outline", 16, Resource("RenraTorTealBrush")));
        title.Children.Add(new TextBlock
        {
            Text = "SPACES",
            FontSize = 11,
            FontWeight = FontWeight.SemiBold,
            Foreground = Resource("RenraTorGreyBrush"),
            VerticalAlignment = VerticalAlignment.Center
        });
        headerGrid.Children.Add(title);

        var refresh = CreateIconButton("mdi-refresh", 16, Resource("RenraTorNavyBrush"), "Refresh");
        Grid.SetColumn(refresh, 1);
        refresh.Margin = new Thickness(6, 0, 0, 0);
        // The command path resolves against the inherited DataContext, not against the button.
        refresh.Bind(Button.CommandProperty, new Binding("RefreshCommand"));
        headerGrid.Children.Add(refresh);

        var create = CreateIconButton("mdi-plus-circle-outline", 18, Resource("RenraTorOrangeBrush"), "Create new space");
        Grid.SetColumn(create, 2);
        create.Margin = new Thickness(6, 0, 0, 0);
        // Visible only for users allowed to create a space, and even then disabled while offline;
        // both conditions are independent bindings.
        create.Bind(IsVisibleProperty, new Binding("CanCreateRoom"));
        create.Bind(IsEnabledProperty, new Binding("!IsOffline"));
        create.Bind(Button.CommandProperty, new Binding("StartCreateRoomCommand"));
        headerGrid.Children.Add(create);

        // New space form
        var newRoom = new Border
        {
            Background = Resource("RenraTorOffWhiteBrush"),
            BorderBrush = Resource("RenraTorGreyLightBrush"),
            BorderThickness = new Thickness(0, 0, 0, 1),
            Padding = new Thickness(12)
        };
        Grid.SetRow(newRoom, 1);
        // The whole form appears and disappears with IsCreatingRoom; the Cancel and Create buttons
        // below bind commands rather than toggling visibility themselves.
        newRoom.Bind(IsVisibleProperty, new Binding("IsCreatingRoom"));
        grid.Children.Add(newRoom);

        var form = new StackPanel { Spacing = 8 };
        newRoom.Child = form;

        form.Children.Add(new TextBlock
        {
            Text = "New space",
            FontWeight = FontWeight.SemiBold,
            FontSize = 12,
            Foreground = Resource("RenraTorNavyBrush")
        });

        // MaxLength stops input past 50 characters at the text box; the view model still receives
        // whatever the binding pushes.
        var nameBox = new TextBox
        {
            MaxLength = 50,
            Watermark = "e.g. Marketing Brain, Q3 Strategy"
        };
        // PropertyChanged pushes NewRoomName on every keystroke instead of on focus loss, so the
        // view model always holds the current text when Create Space is clicked.
        nameBox.Bind(TextBox.TextProperty, new Binding("NewRoomName")
        {
            Mode = BindingMode.TwoWay,
            UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
        });
        form.Children.Add(nameBox);

        var formButtons = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            HorizontalAlignment = HorizontalAlignment.Right,
            Spacing = 6
        };
        form.Children.Add(formButtons);

        var cancel = new Button { Content = "Cancel" };
        cancel.Classes.Add("ghost");
        cancel.Bind(Button.CommandProperty, new Binding("CancelCreateRoomCommand"));
        formButtons.Children.Add(cancel);

        var createRoom = new Button { Content = "Create Space" };
        createRoom.Classes.Add("primary");
        createRoom.Bind(Button.CommandProperty, new Binding("CreateRoomCommand"));
        formButtons.Children.Add(createRoom);

        var loading = new ProgressBar { IsIndeterminate = true, Height = 3 };
        Grid.SetRow(loading, 2);
        loading.Bind(IsVisibleProperty, new Binding("IsLoadingRooms"));
        grid.Children.Add(loading);

        // Room list and empty state
        var listArea = new Grid();
        Grid.SetRow(listArea, 3);
        grid.Children.Add(listArea);

        var rooms = new ListBox
        {
            Background = Brushes.Transparent,
            BorderThickness = new Thickness(0)
        };
        rooms.Bind(ItemsControl.ItemsSourceProperty, new Binding("Rooms"));
        // TwoWay so clicking a row sets SelectedRoom, and a SelectedRoom change made by the view
        // model moves the highlight.
        rooms.Bind(SelectingItemsControl.SelectedItemProperty, new Binding("SelectedRoom") { Mode = BindingMode.TwoWay });
        // These styles are scoped to this ListBox only, so other lists in the application keep
        // their own item padding.
        rooms.Styles.Add(new Style(x => x.OfType<ListBoxItem>())
        {
            Setters = { new Setter(TemplatedControl.PaddingProperty, new Thickness(12, 9)) }
        });
        // Targets the ContentPresenter inside the template of a selected item
        // (ListBoxItem:selected /template/ ContentPresenter), replacing the default selection
        // background with the off-white resource.
        rooms.Styles.Add(new Style(x => x.OfType<ListBoxItem>().Class(":selected").Template().OfType<ContentPresenter>())
        {
            Setters = { new Setter(ContentPresenter.BackgroundProperty, Resource("RenraTorOffWhiteBrush")) }
        });
        // The template ignores both the room object and its name scope; whatever control the call
        // returns gets the room as its DataContext from the ListBoxItem that hosts it.
        rooms.ItemTemplate = new FuncDataTemplate<PortalRoom>((_, _) => (Control)PageLayoutBuilder.BuildVisualTree(null));
        listArea.Children.Add(new ScrollViewer { Content = rooms });

        var empty = new StackPanel
        {
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
            Spacing = 6,
            Margin = new Thickness(16)
        };
        // The leading ! converts the count to a boolean and negates it: Count 0 becomes false,
        // negated to true, and the panel shows; Count 3 becomes true, negated to false, and it
        // hides.
        empty.Bind(IsVisibleProperty, new Binding("!Rooms.Count"));
        empty.Children.Add(new TextBlock
        {
            Text = "No spaces yet.",
            FontSize = 13,
            HorizontalAlignment = HorizontalAlignment.Center,
            Foreground = Resource("RenraTorGreyBrush")
        });
        empty.Children.Add(new TextBlock
        {
            Text = "An account admin can create one with the + button.",
            FontSize = 11,
            TextWrapping = TextWrapping.Wrap,
            TextAlignment = TextAlignment.Center,
            Foreground = Resource("RenraTorGreyBrush")
        });
        listArea.Children.Add(empty);

        return card;
    }

    /// <summary>
    /// Column 1: title or rename bar, offline notice, error banner, the message thread that takes
    /// the spare height, and the composer. The passed scope receives the names ThreadScroll and
    /// Composer.
    /// </summary>
    private Control BuildThread(NameScope nameScope)
    {
        var grid = new Grid { RowDefinitions = new RowDefinitions("Auto,Auto,Auto,*,Auto") };
        Grid.SetColumn(grid, 1);

        // Room title / rename bar
        var titleCard = new Border
        {
            Padding = new Thickness(18, 12),
            Margin = new Thickness(0, 0, 0, 10)
        };
        titleCard.Classes.Add("card");
        Grid.SetRow(titleCard, 0);
        grid.Children.Add(titleCard);

        var titleGrid = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto") };
        titleCard.Child = titleGrid;

        // The read-only title and the rename editor share column 0 of titleGrid; IsRenaming and
        // !IsRenaming guarantee that only one of them is visible.
        var titleView = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8 };
        Grid.SetColumn(titleView, 0);
        titleView.Bind(IsVisibleProperty, new Binding("!IsRenaming"));
        titleGrid.Children.Add(titleView);

        titleView.Children.Add(CreateIcon("mdi-forum-outline", 20, Resource("RenraTorTealBrush")));

        var roomTitle = new TextBlock
        {
            FontSize = 18,
            FontWeight = FontWeight.SemiBold,
            Foreground = Resource("RenraTorNavyBrush"),
            VerticalAlignment = VerticalAlignment.Center,
            TextTrimming = TextTrimming.CharacterEllipsis
        };
        roomTitle.Bind(TextBlock.TextProperty, new Binding("RoomTitle"));
        titleView.Children.Add(roomTitle);

        var rename = CreateIconButton("mdi-pencil-outline", 15, Resource("RenraTorGreyBrush"), "Rename space");
        // Shown only to the room owner and disabled while offline, matching the create button's
        // pattern.
        rename.Bind(IsVisibleProperty, new Binding("IsRoomOwner"));
        rename.Bind(IsEnabledProperty, new Binding("!IsOffline"));
        rename.Bind(Button.CommandProperty, new Binding("StartRenameCommand"));
        titleView.Children.Add(rename);

        var renameView = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto,Auto") };
        Grid.SetColumn(renameView, 0);
        renameView.Bind(IsVisibleProperty, new Binding("IsRenaming"));
        titleGrid.Children.Add(renameView);

        var renameBox = new TextBox { MaxLength = 50 };
        Grid.SetColumn(renameBox, 0);
        // Same two-way, per-keystroke binding as the new-space name, so SaveRenameCommand sees the
        // latest RenameText.
        renameBox.Bind(TextBox.TextProperty, new Binding("RenameText")
        {
            Mode = BindingMode.TwoWay,
            UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
        });
        renameView.Children.Add(renameBox);

        var save = new Button { Content = "Save", Margin = new Thickness(8, 0, 0, 0) };
        save.Classes.Add("primary");
        Grid.SetColumn(save, 1);
        save.Bind(Button.CommandProperty, new Binding("SaveRenameCommand"));
        renameView.Children.Add(save);

        var cancelRename = new Button { Content = "Cancel", Margin = new Thickness(6, 0, 0, 0) };
        cancelRename.Classes.Add("ghost");
        Grid.SetColumn(cancelRename, 2);
        cancelRename.Bind(Button.CommandProperty, new Binding("CancelRenameCommand"));
        renameView.Children.Add(cancelRename);

        // Sits in the Auto column beside whichever title view is visible, so thread loading is
        // indicated in both display and rename modes.
        var loading = new ProgressBar
        {
            Width = 60,
            Height = 3,
            IsIndeterminate = true,
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(12, 0, 0, 0)
        };
        Grid.SetColumn(loading, 1);
        loading.Bind(IsVisibleProperty, new Binding("IsLoadingThread"));
        titleGrid.Children.Add(loading);

        // Offline notice
        var offline = new Border
        {
            Margin = new Thickness(0, 0, 0, 8),
            Background = Brush.Parse("#FFF3CD"),
            BorderBrush = Brush.Parse("#FFEEBA"),
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(6),
            Padding = new Thickness(10, 8)
        };
        Grid.SetRow(offline, 1);
        // Shown purely from IsOffline; the connection retry mentioned in the text is not performed
        // by this view.
        offline.Bind(IsVisibleProperty, new Binding("IsOffline"));
        grid.Children.Add(offline);

        var offlineContent = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8 };
        offline.Child = offlineContent;
        offlineContent.Children.Add(CreateIcon("mdi-wifi-off", 14, Brush.Parse("#856404")));
        offlineContent.Children.Add(new TextBlock
        {
            Foreground = Brush.Parse("#856404"),
            FontSize = 12,
            TextWrapping = TextWrapping.Wrap,
            Text = "Can't reach GarlaVex Work. Showing the last messages loaded — sending, editing and member changes need a connection. Retrying every few seconds."
        });

        // Error banner
        var error = new Border
        {
            Margin = new Thickness(0, 0, 0, 8),
            Background = Brush.Parse("#F8D7DA"),
            BorderBrush = Brush.Parse("#F5C2C7"),
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(6),
            Padding = new Thickness(10, 6)
        };
        Grid.SetRow(error, 2);
        // Null and empty strings both hide the banner, so the view model can clear the error by
        // setting either value.
        error.Bind(IsVisibleProperty, new Binding("ErrorMessage") { Converter = StringConverters.IsNotNullOrEmpty });
        grid.Children.Add(error);

        var errorGrid = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto") };
        error.Child = errorGrid;

        var errorText = new TextBlock
        {
            Foreground = Brush.Parse("#842029"),
            FontSize = 12,
            TextWrapping = TextWrapping.Wrap,
            VerticalAlignment = VerticalAlignment.Center
        };
        Grid.SetColumn(errorText, 0);
        errorText.Bind(TextBlock.TextProperty, new Binding("ErrorMessage"));
        errorGrid.Children.Add(errorText);

        var dismiss = CreateIconButton("mdi-close", 13, Brush.Parse("#842029"), "Dismiss");
        Grid.SetColumn(dismiss, 1);
        dismiss.Bind(Button.CommandProperty, new Binding("DismissErrorCommand"));
        errorGrid.Children.Add(dismiss);

        // Message thread
        var threadCard = new Border { Padding = new Thickness(14) };
        threadCard.Classes.Add("card");
        Grid.SetRow(threadCard, 3);
        grid.Children.Add(threadCard);

        var threadGrid = new Grid();
        threadCard.Child = threadGrid;

        // A plain ItemsControl rather than a ListBox: messages cannot be selected, and each one
        // gets its own control from BuildMessageItem, with the message as its DataContext.
        var messages = new ItemsControl
        {
            ItemTemplate = new FuncDataTemplate<PortalRoomChat>((_, _) => BuildMessageItem())
        };
        messages.Bind(ItemsControl.ItemsSourceProperty, new Binding("Messages"));

        var threadScroll = new ScrollViewer { Name = "ThreadScroll", Content = messages };
        // Registered under the same name as its Name property so a lookup by name in this view's
        // scope finds the scroller after BuildLayout completes the scope.
        nameScope.Register("ThreadScroll", threadScroll);
        threadGrid.Children.Add(threadScroll);

        // Overlays the scroller in the same cell and shows when Messages is empty, using the same
        // count negation as the room list.
        var emptyThread = new StackPanel
        {
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
            Spacing = 8
        };
        emptyThread.Bind(IsVisibleProperty, new Binding("!Messages.Count"));
        threadGrid.Children.Add(emptyThread);

        emptyThread.Children.Add(CreateIcon("mdi-message-text-outline", 36, Resource("RenraTorGreyLightBrush")));

        var emptyTitle = new TextBlock
        {
            FontSize = 14,
            HorizontalAlignment = HorizontalAlignment.Center,
            Foreground = Resource("RenraTorGreyBrush")
        };
        emptyTitle.Bind(TextBlock.TextProperty, new Binding("RoomTitle"));
        emptyThread.Children.Add(emptyTitle);

        var emptyHint = new TextBlock
        {
            Text = "No messages yet. Say hello, or turn on AI Mode to ask Work AI.",
            FontSize = 12,
            HorizontalAlignment = HorizontalAlignment.Center,
            Foreground = Resource("RenraTorGreyBrush")
        };
        // The hint about sending appears only when a room is selected; with no room, only the icon
        // and the RoomTitle text show.
        emptyHint.Bind(IsVisibleProperty, new Binding("HasRoom"));
        emptyThread.Children.Add(emptyHint);

        // Composer
        var composerCard = new Border
        {
            Padding = new Thickness(12, 10),
            Margin = new Thickness(0, 10, 0, 0)
        };
        composerCard.Classes.Add("card");
        Grid.SetRow(composerCard, 4);
        // IsEnabled is inherited, so with no room the AI toggle, text box and Send button are all
        // disabled together regardless of their own bindings.
        composerCard.Bind(IsEnabledProperty, new Binding("HasRoom"));
        grid.Children.Add(composerCard);

        var composerStack = new StackPanel { Spacing = 8 };
        composerCard.Child = composerStack;

        var aiRow = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,Auto,*") };
        composerStack.Children.Add(aiRow);

        var robot = CreateIcon("mdi-robot-outline", 16, Resource("RenraTorOrangeBrush"));
        robot.Margin = new Thickness(0, 0, 6, 0);
        robot.VerticalAlignment = VerticalAlignment.Center;
        Grid.SetColumn(robot, 0);
        aiRow.Children.Add(robot);

        // Identical on and off labels keep the caption fixed; the switch position alone shows the
        // state.
        var aiMode = new ToggleSwitch
        {
            OnContent = "AI Mode",
            OffContent = "AI Mode"
        };
        Grid.SetColumn(aiMode, 1);
        // TwoWay so flipping the switch writes AiMode, and the "Grounded in this space" note below
        // follows the same property.
        aiMode.Bind(ToggleButton.IsCheckedProperty, new Binding("AiMode") { Mode = BindingMode.TwoWay });
        ToolTip.SetTip(aiMode, "Ask Work AI — answers are grounded in this space's knowledge");
        aiRow.Children.Add(aiMode);

        var grounded = new TextBlock
        {
            Text = "Grounded in this space",
            FontSize = 11,
            FontStyle = FontStyle.Italic,
            HorizontalAlignment = HorizontalAlignment.Right,
            VerticalAlignment = VerticalAlignment.Center,
            Foreground = Resource("RenraTorGreyBrush")
        };
        Grid.SetColumn(grounded, 2);
        grounded.Bind(IsVisibleProperty, new Binding("AiMode"));
        aiRow.Children.Add(grounded);

        var inputRow = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto") };
        composerStack.Children.Add(inputRow);

        // AcceptsReturn false keeps Enter from inserting a line break, leaving the key free for
        // the send KeyBinding added below.
        var composer = new TextBox { Name = "Composer", AcceptsReturn = false };
        Grid.SetColumn(composer, 0);
        nameScope.Register("Composer", composer);
        composer.Bind(TextBox.TextProperty, new Binding("ComposerText")
        {
            Mode = BindingMode.TwoWay,
            UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
        });
        composer.Bind(TextBox.WatermarkProperty, new Binding("ComposerWatermark"));
        // The composer is enabled only when the card is enabled (a room exists) and this binding
        // is true (online); either condition alone disables typing.
        composer.Bind(IsEnabledProperty, new Binding("!IsOffline"));
        var enterToSend = new KeyBinding { Gesture = KeyGesture.Parse("Enter") };
        // The composer is the binding's source, so the command resolves against the composer's
        // data context; a KeyBinding is not a control, so it has none of its own.
        enterToSend.Bind(KeyBinding.CommandProperty, new Binding("DataContext.SendCommand") { Source = composer });
        // Registered on the composer, so Enter triggers SendCommand only while key input is routed
        // through the composer.
        composer.KeyBindings.Add(enterToSend);
        inputRow.Children.Add(composer);

        var sendContent = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 6 };
        sendContent.Children.Add(CreateIcon("mdi-send", 14, Brushes.White));
        sendContent.Children.Add(new TextBlock { Text = "Send", Foreground = Brushes.White });

        var send = new Button
        {
            Margin = new Thickness(8, 0, 0, 0),
            Padding = new Thickness(16, 8),
            Content = sendContent
        };
        send.Classes.Add("primary");
        Grid.SetColumn(send, 1);
        // The button and the Enter key bind the same SendCommand, so both paths share whatever
        // CanExecute state the command reports.
        send.Bind(Button.CommandProperty, new Binding("SendCommand"));
        ToolTip.SetTip(send, "Send");
        inputRow.Children.Add(send);

        return grid;
    }

    /// <summary>
    /// Builds column 2: a header that switches between the member list and the add-member list,
    /// both in row 1 and switched by ShowAddMember.
    /// </summary>
    private Control BuildMembersPanel()
    {
        var card = new Border
        {
            Padding = new Thickness(0),
            Margin = new Thickness(16, 0, 0, 0)
        };
        card.Classes.Add("card");
        Grid.SetColumn(card, 2);
        // Disables the entire member panel, header buttons included, when no room is selected.
        card.Bind(IsEnabledProperty, new Binding("HasRoom"));

        var grid = new Grid { RowDefinitions = new RowDefinitions("Auto,*") };
        card.Child = grid;

        // Header
        var header = new Border
        {
            BorderBrush = Resource("RenraTorGreyLightBrush"),
            BorderThickness = new Thickness(0, 0, 0, 1),
            Padding = new Thickness(12, 10)
        };
        Grid.SetRow(header, 0);
        grid.Children.Add(header);

        // The icon and the action button take Auto widths, and the titles fill the middle column.
        var headerGrid = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto") };
        header.Child = headerGrid;

        var icon = CreateIcon("mdi-account-multiple-outline", 16, Resource("RenraTorNavyBrush"));
        icon.Margin = new Thickness(0, 0, 6, 0);
        Grid.SetColumn(icon, 0);
        headerGrid.Children.Add(icon);

        var titles = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 6,
            VerticalAlignment = VerticalAlignment.Center
        };
        Grid.SetColumn(titles, 1);
        headerGrid.Children.Add(titles);

        var membersTitle = new TextBlock
        {
            FontSize = 12,
            FontWeight = FontWeight.SemiBold,
            Foreground = Resource("RenraTorNavyBrush"),
            Text = "Team Members"
        };
        // The two headings are complementary on ShowAddMember, so the header reads either "Team
        // Members" or "Add Team Member", never both.
        membersTitle.Bind(IsVisibleProperty, new Binding("!ShowAddMember"));
        titles.Children.Add(membersTitle);

        var addTitle = new TextBlock
        {
            FontSize = 12,
            FontWeight = FontWeight.SemiBold,
            Foreground = Resource("RenraTorNavyBrush"),
            Text = "Add Team Member"
        };
        addTitle.Bind(IsVisibleProperty, new Binding("ShowAddMember"));
        titles.Children.Add(addTitle);

        var countText = new TextBlock { FontSize = 10, Foreground = Resource("RenraTorGreyBrush") };
        countText.Bind(TextBlock.TextProperty, new Binding("MemberCountDisplay"));

        var countBadge = new Border
        {
            Background = Resource("RenraTorOffWhiteBrush"),
            CornerRadius = new CornerRadius(8),
            Padding = new Thickness(6, 1),
            Child = countText
        };
        // The member count is hidden in add mode because it describes the current members rather
        // than the candidate list.
        countBadge.Bind(IsVisibleProperty, new Binding("!ShowAddMember"));
        titles.Children.Add(countBadge);

        var addMember = CreateIconButton("mdi-account-plus-outline", 16, Resource("RenraTorOrangeBrush"), "Add team member (room admins)");
        Grid.SetColumn(addMember, 2);
        addMember.Bind(IsVisibleProperty, new Binding("!ShowAddMember"));
        // For non-admins the button stays visible but disabled; visibility depends only on add
        // mode.
        addMember.Bind(IsEnabledProperty, new Binding("IsRoomAdmin"));
        addMember.Bind(Button.CommandProperty, new Binding("OpenAddMemberCommand"));
        headerGrid.Children.Add(addMember);

        var closeAdd = CreateIconButton("mdi-close", 16, Resource("RenraTorGreyBrush"), "Close");
        // Shares column 2 with the add button; their opposite ShowAddMember bindings mean only one
        // occupies the slot at a time.
        Grid.SetColumn(closeAdd, 2);
        closeAdd.Bind(IsVisibleProperty, new Binding("ShowAddMember"));
        closeAdd.Bind(Button.CommandProperty, new Binding("CloseAddMemberCommand"));
        headerGrid.Children.Add(closeAdd);

        // Current members
        var members = new ItemsControl
        {
            ItemTemplate = new FuncDataTemplate<PortalRoomUser>((_, _) => BuildMemberRow())
        };
        members.Bind(ItemsControl.ItemsSourceProperty, new Binding("Members"));

        var membersScroll = new ScrollViewer { Padding = new Thickness(8, 6), Content = members };
        Grid.SetRow(membersScroll, 1);
        // The member list and the add area share row 1 and are switched by the same flag as the
        // headings.
        membersScroll.Bind(IsVisibleProperty, new Binding("!ShowAddMember"));
        grid.Children.Add(membersScroll);

        // Account users that can be added
        var addArea = new Grid();
        Grid.SetRow(addArea, 1);
        addArea.Bind(IsVisibleProperty, new Binding("ShowAddMember"));
        grid.Children.Add(addArea);

        // Uses a shared template instance rather than a per-item lambda; each entry in
        // AvailableUsers becomes the DataContext of the control it produces.
        var candidates = new ItemsControl
        {
            ItemTemplate = AddToSpaceItemTemplate
        };
        candidates.Bind(ItemsControl.ItemsSourceProperty, new Binding("AvailableUsers"));
        addArea.Children.Add(new ScrollViewer { Padding = new Thickness(8, 6), Content = candidates });

        var noneLeft = new TextBlock
        {
            Text = "Everyone on the account is already in this space.",
            FontSize = 11,
            TextWrapping = TextWrapping.Wrap,
            TextAlignment = TextAlignment.Center,
            Margin = new Thickness(16),
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
            Foreground = Resource("RenraTorGreyBrush")
        };
        // Overlays the candidate list and appears when AvailableUsers is empty, using the same
        // count negation as the other empty states.
        noneLeft.Bind(IsVisibleProperty, new Binding("!AvailableUsers.Count"));
        addArea.Children.Add(noneLeft);

        return card;
    }
}
