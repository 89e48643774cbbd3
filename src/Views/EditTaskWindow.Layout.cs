/*
 * The window's whole visual tree is built in code. Every value and action reaches it through
 * string bindings, so each name must match a property or command on the `DataContext`. The small
 * builders below each return one reusable piece (a labelled field, a section heading, a date
 * picker, a people picker), and `InitializeComponent` places them into two columns between a
 * header and a footer.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using RenraTor.Desktop.Converters;
using RenraTor.Desktop.Models.Portal;

namespace RenraTor.Desktop.Views;

// The editor's layout, built in code (the window has no .axaml): the task's fields on the left,
// comments below them; staff and client assignees and attached files on the right; Delete,
// Cancel and Save along the bottom. The item cards come from the builders in the other pieces.
public partial class EditTaskWindow : Window
{
    private void InitializeComponent()
    {
        this[!TitleProperty] = new Binding("WindowTitle");
        Width = 980;
        Height = 760;
        MinWidth = 720;
        MinHeight = 560;
        WindowStartupLocation = WindowStartupLocation.CenterOwner;
        ShowInTaskbar = false;
        RequestedThemeVariant = Avalonia.Styling.ThemeVariant.Light;
        Foreground = new SolidColorBrush(Color.Parse("#1F2A36"));
        this[!BackgroundProperty] = this.GetResourceObservable("RenraTorOffWhiteBrush").ToBinding();

        var header = new Border
        {
            Padding = new Thickness(20, 14),
            [!Border.BackgroundProperty] = this.GetResourceObservable("RenraTorNavyBrush").ToBinding(),
            Child = new StackPanel
            {
                Spacing = 2,
                Children =
                {
                    new TextBlock { FontSize = 18, FontWeight = FontWeight.SemiBold, Foreground = Brushes.White, [!TextBlock.TextProperty] = new Binding("WindowTitle") },
                    new TextBlock { FontSize = 12, Foreground = Brushes.White, Opacity = 0.8, [!TextBlock.TextProperty] = new Binding("ProjectName") },
                },
            },
        };
        DockPanel.SetDock(header, Dock.Top);

        var left = new StackPanel
        {
            Spacing = 12,
            Children =
            {
                Field("TITLE", new TextBox { [!TextBox.TextProperty] = new Binding("TaskTitle", BindingMode.TwoWay) }),
                new Grid
                {
                    ColumnDefinitions = new ColumnDefinitions("*,12,*,12,*"),
                    Children =
                    {
                        Field("STATUS", new ComboBox
                        {
                            HorizontalAlignment = HorizontalAlignment.Stretch,
                            [!ItemsControl.ItemsSourceProperty] = new Binding("StatusOptions"),
                            [!ComboBox.SelectedItemProperty] = new Binding("SelectedStatus", BindingMode.TwoWay),
                        }, 0),
                        Field("PRIORITY", new ComboBox
                        {
                            HorizontalAlignment = HorizontalAlignment.Stretch,
                            [!ItemsControl.ItemsSourceProperty] = new Binding("PriorityOptions"),
                            [!ComboBox.SelectedItemProperty] = new Binding("SelectedPriority", BindingMode.TwoWay),
                        }, 2),
                        Field("ESTIMATED TIME", new TextBox { [!TextBox.TextProperty] = new Binding("EstimatedTime", BindingMode.TwoWay) }, 4),
                    },
                },
                new Grid
                {
                    ColumnDefinitions = new ColumnDefinitions("*,12,*"),
                    Children =
                    {
                        Field("START DATE", DatePicker("Start"), 0),
                        Field("TARGET DATE", DatePicker("End"), 2),
                    },
                },
                Field("DESCRIPTION", new TextBox
                {
                    AcceptsReturn = true,
                    TextWrapping = TextWrapping.Wrap,
                    MinHeight = 90,
                    MaxHeight = 200,
                    [!TextBox.TextProperty] = new Binding("Description", BindingMode.TwoWay),
                }),
                Heading("COMMENTS"),
                new ItemsControl
                {
                    ItemTemplate = CommentTemplate,
                    [!ItemsControl.ItemsSourceProperty] = new Binding("Comments"),
                },
                new TextBlock
                {
                    Text = "Editing your comment",
                    FontSize = 11,
                    [!Visual.IsVisibleProperty] = new Binding("IsEditingComment"),
                    [!TextBlock.ForegroundProperty] = this.GetResourceObservable("RenraTorGreyBrush").ToBinding(),
                },
                new TextBox
                {
                    AcceptsReturn = true,
                    TextWrapping = TextWrapping.Wrap,
                    MinHeight = 60,
                    Watermark = "Write a comment",
                    [!TextBox.TextProperty] = new Binding("NewCommentText", BindingMode.TwoWay),
                },
                new StackPanel
                {
                    Orientation = Orientation.Horizontal,
                    HorizontalAlignment = HorizontalAlignment.Right,
                    Spacing = 8,
                    Children =
                    {
                        new Button { Content = "Cancel edit", [!Visual.IsVisibleProperty] = new Binding("IsEditingComment"), [!Button.CommandProperty] = new Binding("CancelCommentEditCommand") },
                        new Button { Content = "Post", Classes = { "accent" }, [!InputElement.IsEnabledProperty] = new Binding("IsNotBusy"), [!Button.CommandProperty] = new Binding("PostCommentCommand") },
                    },
                },
            },
        };

        var services = new CompiledAvaloniaXaml.XamlIlContext.Context<EditTaskWindow>(null, [], "avares://RenraTor.Desktop/Views/EditTaskWindow.axaml") { RootObject = this };
        var right = new StackPanel
        {
            Spacing = 10,
            Children =
            {
                Heading("TEAM MEMBERS"),
                new ItemsControl
                {
                    ItemTemplate = new FuncDataTemplate<PortalAssignee>((_, _) => (Control)XamlViewBuilders.BuildBorderView(services)!),
                    [!ItemsControl.ItemsSourceProperty] = new Binding("StaffAssignees"),
                },
                Picker("AccountUsers", "SelectedStaffToAdd", "AddStaffAssigneeCommand", "Add team member",
                    new FuncDataTemplate<PortalAccountUser>((_, _) => (Control)XamlViewBuilders.BuildStackPanelView(services)!)),
                Heading("CLIENTS"),
                new ItemsControl
                {
                    ItemTemplate = new FuncDataTemplate<PortalAssignee>((_, _) => (Control)XamlClosure_4.Build_4(services)),
                    [!ItemsControl.ItemsSourceProperty] = new Binding("ClientAssignees"),
                },
                Picker("Clients", "SelectedClientToAdd", "AddClientAssigneeCommand", "Add client",
                    new FuncDataTemplate<PortalClient>((_, _) => (Control)XamlClosure_4.Build_3(services))),
                Heading("FILES"),
                new ItemsControl
                {
                    ItemTemplate = new FuncDataTemplate<PortalGroupFile>((_, _) => BuildAttachmentItem()),
                    [!ItemsControl.ItemsSourceProperty] = new Binding("Attachments"),
                },
                new Button
                {
                    Content = "Attach file…",
                    HorizontalAlignment = HorizontalAlignment.Left,
                    [!InputElement.IsEnabledProperty] = new Binding("IsNotBusy"),
                    [!Button.CommandProperty] = new Binding("AttachFileCommand"),
                },
            },
        };
        Grid.SetColumn(right, 2);

        var body = new ScrollViewer
        {
            Content = new Grid
            {
                Margin = new Thickness(20),
                ColumnDefinitions = new ColumnDefinitions("3*,20,2*"),
                Children = { left, right },
            },
        };

        var error = new Border
        {
            Background = new SolidColorBrush(Color.Parse("#FCEBEA")),
            BorderBrush = new SolidColorBrush(Color.Parse("#F1B4B0")),
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(6),
            Padding = new Thickness(10, 6),
            Margin = new Thickness(12, 0),
            VerticalAlignment = VerticalAlignment.Center,
            [!Visual.IsVisibleProperty] = new Binding("ErrorMessage") { Converter = StringConverters.IsNotNullOrEmpty },
            Child = new TextBlock
            {
                FontSize = 12,
                TextWrapping = TextWrapping.Wrap,
                Foreground = new SolidColorBrush(Color.Parse("#B73127")),
                [!TextBlock.TextProperty] = new Binding("ErrorMessage"),
            },
        };
        Grid.SetColumn(error, 1);

        var deleteButton = new Button { Content = "Delete", Classes = { "outline" }, [!InputElement.IsEnabledProperty] = new Binding("IsNotBusy"), [!Button.CommandProperty] = new Binding("DeleteCommand") };
        var cancelButton = new Button { Content = "Cancel", Margin = new Thickness(0, 0, 8, 0), [!Button.CommandProperty] = new Binding("CancelCommand") };
        var saveButton = new Button { Content = "Save", Classes = { "primary" }, [!Button.CommandProperty] = new Binding("SaveCommand") };
        Grid.SetColumn(cancelButton, 2);
        Grid.SetColumn(saveButton, 3);

        var footer = new Border
        {
            Background = Brushes.White,
            BorderThickness = new Thickness(0, 1, 0, 0),
            Padding = new Thickness(20, 12),
            [!Border.BorderBrushProperty] = this.GetResourceObservable("RenraTorGreyLightBrush").ToBinding(),
            Child = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto,Auto"),
                Children = { deleteButton, error, cancelButton, saveButton },
            },
        };
        DockPanel.SetDock(footer, Dock.Bottom);

        Content = new DockPanel { Children = { header, footer, body } };
    }

    /// <summary>
    /// The label sits above the editor. The column only takes effect when the field's parent is a
    /// `Grid`, so for fields stacked directly in a `StackPanel` it is ignored.
    /// </summary>
    private static StackPanel Field(string label, Control editor, int column = 0)
    {
        var field = new StackPanel { Spacing = 4, Children = { new TextBlock { Text = label, Classes = { "field-label" } }, editor } };
        Grid.SetColumn(field, column);
        return field;
    }

    private static TextBlock Heading(string text) =>
        new() { Text = text, Classes = { "field-label" }, Margin = new Thickness(0, 8, 0, 0) };

    /// <summary>
    /// The two-way binding goes through the converter, because the picker works in `DateTime` while
    /// the bound property is converted from `DateTimeOffset`.
    /// </summary>
    private static CalendarDatePicker DatePicker(string property) => new()
    {
        HorizontalAlignment = HorizontalAlignment.Stretch,
        [!CalendarDatePicker.SelectedDateProperty] = new Binding(property, BindingMode.TwoWay) { Converter = DateTimeOffsetToDateTimeConverter.Instance },
    };

    /// <summary>A combo box of people to add with its Add button.</summary>
    private static Grid Picker(string items, string selected, string command, string placeholder, IDataTemplate itemTemplate)
    {
        var combo = new ComboBox
        {
            HorizontalAlignment = HorizontalAlignment.Stretch,
            PlaceholderText = placeholder,
            ItemTemplate = itemTemplate,
            [!ItemsControl.ItemsSourceProperty] = new Binding(items),
            [!ComboBox.SelectedItemProperty] = new Binding(selected, BindingMode.TwoWay),
        };
        var add = new Button
        {
            Content = "Add",
            Margin = new Thickness(8, 0, 0, 0),
            [!InputElement.IsEnabledProperty] = new Binding("IsNotBusy"),
            [!Button.CommandProperty] = new Binding(command),
        };
        Grid.SetColumn(add, 1);
        // The combo box takes the remaining width and the Add button sizes to its content. The
        // button is enabled by `IsNotBusy` alone, not by whether a person is chosen.
        return new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto"), Children = { combo, add } };
    }
}
