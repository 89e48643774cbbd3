/*
 * Builds in code the visual tree for one chat message, with the message as its DataContext. Three
 * bubbles (assistant reply, someone else's message and own message) share one Grid cell, and each
 * one's visibility is bound to a flag on the message. Buttons reach the page's commands through
 * FromPage bindings and pass the message itself as CommandParameter. Colours come either from
 * application resources through FindBrush or from fixed ARGB values through Solid.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Projektanker.Icons.Avalonia;

namespace RenraTor.Desktop.Views.Pages;

public partial class ChatPageView : UserControl
{
    /// <summary>
    /// Looks the key up under the application's current theme variant. It returns null when there
    /// is no application, the key is missing or the resource is not a brush. Callers assign that
    /// null straight to Foreground or Background.
    /// </summary>
    private static IBrush? FindBrush(string key)
    {
        if (Application.Current is { } app && app.TryGetResource(key, app.ActualThemeVariant, out var value))
            return value as IBrush;
        return null;
    }

    /// <summary>
    /// The uint is ARGB with alpha in the top byte, so 0xFFB9C7D6 is fully opaque. Each call
    /// creates a new brush instance.
    /// </summary>
    private static IBrush Solid(uint argb) => new ImmutableSolidColorBrush(argb);

    /// <summary>
    /// Message items use the message as their DataContext, but the commands and IsSending live on the
    /// page's DataContext. This walks up to the nearest UserControl ancestor to reach them. If the
    /// item ends up inside another UserControl, that one is found first instead.
    /// </summary>
    private static Binding FromPage(string path) => new(path)
    {
        RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(UserControl) }
    };

    /// <summary>
    /// The binding has no source, so it resolves against the inherited DataContext, which is the
    /// message.
    /// </summary>
    private static TextBlock BoundText(string path, double fontSize)
    {
        var text = new TextBlock { FontSize = fontSize };
        text.Bind(TextBlock.TextProperty, new Binding(path));
        return text;
    }

    /// <summary>
    /// A SelectableTextBlock lets the user select the message text. It derives from TextBlock, so
    /// binding TextBlock.TextProperty to PlainText works on it.
    /// </summary>
    private static SelectableTextBlock MessageText(IBrush foreground)
    {
        var text = new SelectableTextBlock
        {
            TextWrapping = TextWrapping.Wrap,
            Foreground = foreground,
            FontSize = 13
        };
        text.Bind(TextBlock.TextProperty, new Binding("PlainText"));
        return text;
    }

    /// <summary>
    /// Places the button in the given column of the caller's Grid. It hides the button while the
    /// message is being edited and disables it while the page is sending. Clicking runs the page
    /// command named by commandPath with the message as its parameter.
    /// </summary>
    private static Button IconButton(int column, string tip, string commandPath, string icon)
    {
        var button = new Button
        {
            Padding = new Thickness(4, 2, 4, 2),
            Background = Brushes.Transparent,
            BorderThickness = new Thickness(0)
        };
        Grid.SetColumn(button, column);
        // A leading "!" negates the bound boolean, so the button is visible only when IsEditing is
        // false.
        button.Bind(Visual.IsVisibleProperty, new Binding("!IsEditing"));
        // The ancestor found is the page UserControl itself, so the "DataContext." prefix reaches
        // its view model. Negating IsSending disables the button during a send.
        button.Bind(InputElement.IsEnabledProperty, FromPage("!DataContext.IsSending"));
        ToolTip.SetTip(button, tip);
        button.Bind(Button.CommandProperty, FromPage(commandPath));
        // A Binding with no path yields the DataContext itself, so the command receives the
        // message object.
        button.Bind(Button.CommandParameterProperty, new Binding());
        button.Content = new Icon { Value = icon, FontSize = 12, Foreground = Solid(0xFFB9C7D6) };
        return button;
    }

    /// <summary>
    /// The class name lets styles target the button, for example as "ghost" or "primary". Unlike
    /// IconButton, it has no IsEditing or IsSending bindings, so it stays enabled during a send.
    /// </summary>
    private static Button TextButton(string cssClass, string content, string commandPath)
    {
        var button = new Button { Content = content };
        button.Classes.Add(cssClass);
        button.Bind(Button.CommandProperty, FromPage(commandPath));
        button.Bind(Button.CommandParameterProperty, new Binding());
        return button;
    }

    /// <summary>
    /// Returns a fresh tree on each call. Which bubble shows is decided only by the message's
    /// IsAssistant, IsFromOther and IsMine flags.
    /// </summary>
    internal static Control BuildMessageItem()
    {
        // The Grid has no row or column definitions, so all three bubbles overlap in one cell.
        // Hidden bubbles take no space, leaving the visible one to size the item.
        var root = new Grid { Margin = new Thickness(0, 5, 0, 5) };

        // Assistant reply
        var assistantBubble = new Border
        {
            HorizontalAlignment = HorizontalAlignment.Left,
            MaxWidth = 720,
            Background = Solid(0xFF0B6E78),
            CornerRadius = new CornerRadius(10, 10, 10, 2),
            Padding = new Thickness(14, 10, 14, 10)
        };
        // CornerRadius takes top-left, top-right, bottom-right, bottom-left, so the value 2 gives
        // a sharp bottom-left corner on this left-aligned bubble.
        assistantBubble.Bind(Visual.IsVisibleProperty, new Binding("IsAssistant"));
        var assistantBody = new StackPanel { Spacing = 4 };
        var assistantHeader = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 6 };
        assistantHeader.Children.Add(new Icon { Value = "mdi-robot-outline", FontSize = 14, Foreground = Brushes.White });
        var assistantName = BoundText("SenderName", 12);
        assistantName.FontWeight = FontWeight.SemiBold;
        assistantName.Foreground = Brushes.White;
        assistantHeader.Children.Add(assistantName);
        var assistantTime = BoundText("TimeText", 10);
        assistantTime.Foreground = Solid(0xFFCDEBEE);
        assistantTime.VerticalAlignment = VerticalAlignment.Center;
        assistantHeader.Children.Add(assistantTime);
        assistantBody.Children.Add(assistantHeader);
        assistantBody.Children.Add(MessageText(Brushes.White));
        assistantBubble.Child = assistantBody;
        root.Children.Add(assistantBubble);

        // Message from someone else
        var otherBubble = new Border
        {
            HorizontalAlignment = HorizontalAlignment.Left,
            MaxWidth = 560,
            Background = Solid(0xFFEEF2F7),
            CornerRadius = new CornerRadius(10, 10, 10, 2),
            Padding = new Thickness(12, 8, 12, 8)
        };
        otherBubble.Bind(Visual.IsVisibleProperty, new Binding("IsFromOther"));
        var otherBody = new StackPanel { Spacing = 3 };
        var otherHeader = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 6 };
        var otherName = BoundText("SenderName", 12);
        otherName.FontWeight = FontWeight.SemiBold;
        // The named resource may be absent, in which case the foreground is set to null.
        otherName.Foreground = FindBrush("RenraTorNavyBrush");
        otherHeader.Children.Add(otherName);
        var agentBadge = new Border
        {
            Background = Brushes.White,
            CornerRadius = new CornerRadius(6),
            Padding = new Thickness(5, 1, 5, 1)
        };
        // The badge appears next to the sender name only for posts whose IsAgentPost is true, and
        // it shows AgentName.
        agentBadge.Bind(Visual.IsVisibleProperty, new Binding("IsAgentPost"));
        ToolTip.SetTip(agentBadge, "Posted by an AI agent");
        var agentContent = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 3 };
        agentContent.Children.Add(new Icon { Value = "mdi-robot-outline", FontSize = 10, Foreground = FindBrush("RenraTorNavyBrush") });
        var agentName = BoundText("AgentName", 10);
        agentName.Foreground = FindBrush("RenraTorNavyBrush");
        agentContent.Children.Add(agentName);
        agentBadge.Child = agentContent;
        otherHeader.Children.Add(agentBadge);
        var otherTime = BoundText("TimeText", 10);
        otherTime.Foreground = FindBrush("RenraTorGreyBrush");
        otherTime.VerticalAlignment = VerticalAlignment.Center;
        otherHeader.Children.Add(otherTime);
        otherBody.Children.Add(otherHeader);
        otherBody.Children.Add(MessageText(Solid(0xFF1A1A1A)));
        otherBubble.Child = otherBody;
        root.Children.Add(otherBubble);

        // Own message
        var mineBubble = new Border
        {
            HorizontalAlignment = HorizontalAlignment.Right,
            MaxWidth = 560,
            MinWidth = 200,
            Background = FindBrush("RenraTorNavyBrush"),
            CornerRadius = new CornerRadius(10, 10, 2, 10),
            Padding = new Thickness(12, 8, 12, 8)
        };
        // The small corner here is bottom-right, matching the right alignment. MinWidth 200 leaves
        // room for the name, time and two icon buttons in the header.
        mineBubble.Bind(Visual.IsVisibleProperty, new Binding("IsMine"));
        var mineBody = new StackPanel { Spacing = 3 };

        // "*,Auto,Auto" gives the name and time all remaining width, while the edit and delete
        // buttons in columns 1 and 2 take only their own width.
        var mineHeader = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto,Auto") };
        var mineTitle = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 6 };
        Grid.SetColumn(mineTitle, 0);
        var mineName = BoundText("SenderName", 12);
        mineName.FontWeight = FontWeight.SemiBold;
        mineName.Foreground = Brushes.White;
        mineTitle.Children.Add(mineName);
        var mineTime = BoundText("TimeText", 10);
        mineTime.Foreground = Solid(0xFFB9C7D6);
        mineTime.VerticalAlignment = VerticalAlignment.Center;
        mineTitle.Children.Add(mineTime);
        mineHeader.Children.Add(mineTitle);
        // Only the edit button gets a left margin, which separates the pair of icons from the
        // title.
        var editButton = IconButton(1, "Edit message", "DataContext.BeginEditMessageCommand", "mdi-pencil-outline");
        editButton.Margin = new Thickness(8, 0, 0, 0);
        mineHeader.Children.Add(editButton);
        mineHeader.Children.Add(IconButton(2, "Delete message", "DataContext.AskDeleteMessageCommand", "mdi-trash-can-outline"));
        mineBody.Children.Add(mineHeader);

        var mineText = MessageText(Brushes.White);
        // This binding and the editor's IsEditing binding are opposites, so the text and the
        // editor swap places while a message is edited.
        mineText.Bind(Visual.IsVisibleProperty, new Binding("!IsEditing"));
        mineBody.Children.Add(mineText);

        var thinking = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 6 };
        // Shows a waiting line under the user's own message while AiWaiting is true, independent
        // of editing.
        thinking.Bind(Visual.IsVisibleProperty, new Binding("AiWaiting"));
        thinking.Children.Add(new Icon { Value = "mdi-robot-outline", FontSize = 12, Foreground = Solid(0xFFB9C7D6) });
        thinking.Children.Add(new TextBlock
        {
            Text = "Work AI is thinking…",
            FontSize = 11,
            FontStyle = FontStyle.Italic,
            Foreground = Solid(0xFFB9C7D6)
        });
        mineBody.Children.Add(thinking);

        var editor = new StackPanel { Spacing = 6 };
        editor.Bind(Visual.IsVisibleProperty, new Binding("IsEditing"));
        var editBox = new TextBox
        {
            AcceptsReturn = true,
            TextWrapping = TextWrapping.Wrap,
            MinWidth = 320
        };
        // TwoWay with PropertyChanged writes every keystroke to EditText, rather than waiting for
        // focus loss, so Save sees the current text.
        editBox.Bind(TextBox.TextProperty, new Binding("EditText")
        {
            Mode = BindingMode.TwoWay,
            UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
        });
        editor.Children.Add(editBox);
        var editActions = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            HorizontalAlignment = HorizontalAlignment.Right,
            Spacing = 6
        };
        // Both buttons pass the message as the parameter, so the page knows which message's edit
        // to cancel or save.
        editActions.Children.Add(TextButton("ghost", "Cancel", "DataContext.CancelEditMessageCommand"));
        editActions.Children.Add(TextButton("primary", "Save", "DataContext.SaveEditMessageCommand"));
        editor.Children.Add(editActions);
        mineBody.Children.Add(editor);

        var deleteConfirm = new Border
        {
            Background = Brushes.White,
            CornerRadius = new CornerRadius(6),
            Padding = new Thickness(8, 6, 8, 6),
            Margin = new Thickness(0, 4, 0, 0)
        };
        // The confirmation panel is bound only to IsConfirmingDelete, so it can appear alongside
        // the text or the editor.
        deleteConfirm.Bind(Visual.IsVisibleProperty, new Binding("IsConfirmingDelete"));
        var deleteGrid = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto,Auto") };
        var deleteQuestion = new TextBlock
        {
            Text = "Delete this message?",
            FontSize = 12,
            Foreground = Solid(0xFF842029),
            VerticalAlignment = VerticalAlignment.Center
        };
        Grid.SetColumn(deleteQuestion, 0);
        deleteGrid.Children.Add(deleteQuestion);
        // "Keep" runs CancelDeleteMessageCommand, and "Delete" in column 2 runs
        // DeleteMessageCommand. Both are resolved on the page.
        var keepButton = TextButton("ghost", "Keep", "DataContext.CancelDeleteMessageCommand");
        Grid.SetColumn(keepButton, 1);
        keepButton.Margin = new Thickness(8, 0, 0, 0);
        deleteGrid.Children.Add(keepButton);
        var deleteButton = TextButton("primary", "Delete", "DataContext.DeleteMessageCommand");
        Grid.SetColumn(deleteButton, 2);
        deleteButton.Margin = new Thickness(6, 0, 0, 0);
        deleteGrid.Children.Add(deleteButton);
        deleteConfirm.Child = deleteGrid;
        mineBody.Children.Add(deleteConfirm);

        mineBubble.Child = mineBody;
        root.Children.Add(mineBubble);

        // The caller receives the root Grid containing all three bubbles.
        return root;
    }
}
