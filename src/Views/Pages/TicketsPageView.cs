/*
 * Builds the whole ticket list page in code rather than markup. BuildLayout puts a filter card, a
 * message strip and a results area into the three rows of one grid and makes that grid the
 * control's content. Every interactive part is wired by binding paths resolved against the
 * inherited DataContext, so filter state, the filtered list, counts, messages and commands all
 * live there, and the view keeps no state of its own. Option and row templates are
 * FuncDataTemplates. Theme brushes are looked up once through FindBrush while the tree is built,
 * so they are fixed values rather than live resource references.
 */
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
using Avalonia.Media.Immutable;
using Projektanker.Icons.Avalonia;
using RenraTor.Desktop.Converters;
using RenraTor.Desktop.Models.Portal;
using RenraTor.Desktop.ViewModels.Pages;

namespace RenraTor.Desktop.Views.Pages
{
    public partial class TicketsPageView : UserControl
    {
        /// <summary>
        /// Replaces the control's Content with a freshly built tree, so anything placed in Content
        /// before this call is discarded.
        /// </summary>
        private static void BuildLayout(TicketsPageView root)
        {
            // Row 0 and row 1 size to their content, and the star row gives all remaining height
            // to the results. That bounded height is what lets the ticket list scroll inside its
            // ScrollViewer instead of growing without limit.
            var layout = new Grid
            {
                RowDefinitions = new RowDefinitions("Auto,Auto,*"),
                Margin = new Thickness(24),
            };

            // Each builder sets Grid.Row on its own root element, so the row an element lands in
            // comes from that attached property and not from the order of these Add calls.
            layout.Children.Add(BuildFilterCard(root));
            layout.Children.Add(BuildMessages());
            layout.Children.Add(BuildResults(root));

            root.Content = layout;
        }

        /// <summary>
        /// Lays the filter controls out top to bottom in one card: a header row of toggles and
        /// buttons, the status options, the customer, team member and tag selectors, two date
        /// ranges, the keyword box and a live summary. None of these handle events; each one only
        /// binds to a DataContext property or command.
        /// </summary>
        private static Border BuildFilterCard(TicketsPageView root)
        {
            // Column 1 is the only star column, so the title text takes the free space and pushes
            // the two buttons in columns 2 and 3 to the right edge.
            var header = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto,Auto"),
            };

            header.Children.Add(new StackPanel
            {
                [Grid.ColumnProperty] = 0,
                Orientation = Orientation.Horizontal,
                Spacing = 6,
                Children =
                {
                    new ToggleButton
                    {
                        // IsChecked is bound OneWay, so the toggle's checked state follows the
                        // view-model flag and is not written back. Only the bound command changes
                        // the flag, and the new value then flows back into the button.
                        Content = "Open",
                        [!ToggleButton.IsCheckedProperty] = new Binding("IsOpenFilter") { Mode = BindingMode.OneWay },
                        [!Button.CommandProperty] = new Binding("ToggleOpenCommand"),
                        Padding = new Thickness(14, 6),
                    },
                    new ToggleButton
                    {
                        Content = "Completed",
                        [!ToggleButton.IsCheckedProperty] = new Binding("IsCompletedFilter") { Mode = BindingMode.OneWay },
                        [!Button.CommandProperty] = new Binding("ToggleCompletedCommand"),
                        Padding = new Thickness(14, 6),
                    },
                },
            });

            // FindBrush may return null when the key is missing, and then Foreground is simply
            // left unset.
            header.Children.Add(new TextBlock
            {
                [Grid.ColumnProperty] = 1,
                Text = "Filter tickets",
                Margin = new Thickness(16, 0, 0, 0),
                VerticalAlignment = VerticalAlignment.Center,
                FontSize = 14,
                FontWeight = FontWeight.SemiBold,
                Foreground = FindBrush(root, "RenraTorNavyBrush"),
            });

            // The "primary" and "outline" classes do not style anything here; they only matter if
            // matching style selectors exist elsewhere in the application.
            header.Children.Add(new Button
            {
                [Grid.ColumnProperty] = 2,
                Classes = { "primary" },
                Padding = new Thickness(14, 6),
                Margin = new Thickness(0, 0, 8, 0),
                [!Button.CommandProperty] = new Binding("NewTicketCommand"),
                [ToolTip.TipProperty] = "Create a ticket",
                Content = new StackPanel
                {
                    Orientation = Orientation.Horizontal,
                    Spacing = 6,
                    Children =
                    {
                        new Icon { Value = "mdi-plus", FontSize = 14 },
                        new TextBlock { Text = "New ticket" },
                    },
                },
            });

            // Only invokes ResetFiltersCommand. Whatever gets cleared shows up here because every
            // filter control is bound to the state the command changes.
            header.Children.Add(new Button
            {
                [Grid.ColumnProperty] = 3,
                Classes = { "outline" },
                Padding = new Thickness(12, 6),
                [!Button.CommandProperty] = new Binding("ResetFiltersCommand"),
                [ToolTip.TipProperty] = "Reset all filters",
                Content = new StackPanel
                {
                    Orientation = Orientation.Horizontal,
                    Spacing = 6,
                    Children =
                    {
                        new Icon
                        {
                            Value = "mdi-filter-off-outline",
                            FontSize = 14,
                            Foreground = FindBrush(root, "RenraTorNavyBrush"),
                        },
                        new TextBlock
                        {
                            Text = "Reset",
                            FontSize = 12,
                            Foreground = FindBrush(root, "RenraTorNavyBrush"),
                            VerticalAlignment = VerticalAlignment.Center,
                        },
                    },
                },
            });

            // Each status option is drawn with the shared option template, stacked vertically 4
            // pixels apart.
            var statusFilter = new StackPanel
            {
                Spacing = 6,
                Children =
                {
                    FieldLabel("STATUS"),
                    new ItemsControl
                    {
                        [!ItemsControl.ItemsSourceProperty] = new Binding("StatusOptions"),
                        ItemsPanel = new FuncTemplate<Panel?>(() => new StackPanel
                        {
                            Orientation = Orientation.Vertical,
                            Spacing = 4,
                        }),
                        ItemTemplate = BuildOptionTemplate(),
                    },
                },
            };

            // Columns 1 and 3 are fixed 12-pixel spacers, so the three selectors sit in columns 0,
            // 2 and 4. The tag button in column 4 is sized to its content, and the other two split
            // the rest evenly.
            var selectionFilters = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("*,12,*,12,Auto"),
            };

            // SelectedItem is TwoWay, so picking an entry writes the CompanyFilterOption object
            // itself back to SelectedCompanyOption. The template shows only its Label.
            selectionFilters.Children.Add(new StackPanel
            {
                [Grid.ColumnProperty] = 0,
                Spacing = 4,
                Children =
                {
                    FieldLabel("CUSTOMER"),
                    new ComboBox
                    {
                        HorizontalAlignment = HorizontalAlignment.Stretch,
                        [!ItemsControl.ItemsSourceProperty] = new Binding("CompanyOptions"),
                        [!SelectingItemsControl.SelectedItemProperty] = new Binding("SelectedCompanyOption") { Mode = BindingMode.TwoWay },
                        ItemTemplate = new FuncDataTemplate<CompanyFilterOption>((option, _) => new TextBlock
                        {
                            FontSize = 12,
                            [!TextBlock.TextProperty] = new Binding("Label"),
                        }),
                    },
                },
            });

            // TwoWay binding pushes the typed text into AssigneeFilterText. How often that happens
            // depends on the binding's default update trigger, since none is given here.
            selectionFilters.Children.Add(new StackPanel
            {
                [Grid.ColumnProperty] = 2,
                Spacing = 4,
                Children =
                {
                    FieldLabel("TEAM MEMBER"),
                    new TextBox
                    {
                        [!TextBox.TextProperty] = new Binding("AssigneeFilterText") { Mode = BindingMode.TwoWay },
                        Watermark = "Filter by team member",
                    },
                },
            });

            // The tag picker lives in a flyout, and the whole drop-down button, flyout included,
            // is disabled while IsTagsPopupEnabled is false.
            selectionFilters.Children.Add(new StackPanel
            {
                [Grid.ColumnProperty] = 4,
                Spacing = 4,
                Children =
                {
                    FieldLabel("TAGS"),
                    new DropDownButton
                    {
                        Content = "Tags",
                        MinWidth = 110,
                        [!InputElement.IsEnabledProperty] = new Binding("IsTagsPopupEnabled"),
                        Flyout = new Flyout
                        {
                            Placement = PlacementMode.BottomEdgeAlignedRight,
                            Content = new StackPanel
                            {
                                Spacing = 6,
                                MinWidth = 200,
                                MaxHeight = 360,
                                Children =
                                {
                                    new ScrollViewer
                                    {
                                        // The tag list is capped at 300 pixels inside a 360-pixel
                                        // panel. That leaves room for the match-all checkbox below
                                        // it, which stays visible while the list scrolls.
                                        MaxHeight = 300,
                                        Content = new ItemsControl
                                        {
                                            [!ItemsControl.ItemsSourceProperty] = new Binding("TagOptions"),
                                            ItemTemplate = BuildOptionTemplate(),
                                        },
                                    },
                                    new CheckBox
                                    {
                                        Content = "Match all selected tags",
                                        FontSize = 11,
                                        [!ToggleButton.IsCheckedProperty] = new Binding("MatchAllTags") { Mode = BindingMode.TwoWay },
                                    },
                                },
                            },
                        },
                    },
                },
            });

            // Shown only while IsOpenFilter is true. Its visibility is independent of the
            // completed range below, so both ranges can show at once, or neither.
            var createdRange = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("*,12,*"),
                [!Visual.IsVisibleProperty] = new Binding("IsOpenFilter"),
                Children =
                {
                    DateField("FROM", "FilterCreatedFrom", 0),
                    DateField("TO", "FilterCreatedTo", 2),
                },
            };

            // Same layout as the created range but bound to the completed-date properties, and
            // visible only while IsCompletedFilter is true.
            var completedRange = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("*,12,*"),
                [!Visual.IsVisibleProperty] = new Binding("IsCompletedFilter"),
                Children =
                {
                    DateField("COMPLETED FROM", "FilterCompletedFrom", 0),
                    DateField("COMPLETED TO", "FilterCompletedTo", 2),
                },
            };

            // Keyword text goes two-way into SearchText, and the view does no filtering of its
            // own.
            var keyword = new StackPanel
            {
                Spacing = 4,
                Children =
                {
                    FieldLabel("KEYWORD"),
                    new TextBox
                    {
                        [!TextBox.TextProperty] = new Binding("SearchText") { Mode = BindingMode.TwoWay },
                        Watermark = "Keyword search...",
                    },
                },
            };

            // The summary sentence is built from inlines so that only the count is data-bound and
            // bold, while the surrounding words stay fixed.
            var summaryText = new TextBlock
            {
                FontSize = 12,
                Foreground = FindBrush(root, "RenraTorGreyBrush"),
            };
            // Inlines is assumed non-null right after construction. Adding a plain string creates
            // a Run for that text.
            summaryText.Inlines!.Add("Filters apply automatically. ");
            summaryText.Inlines.Add(new Run { Text = "Showing" });
            summaryText.Inlines.Add(" ");
            // The count reaches Run.Text through the binding, so a FilteredCount of 7 reads
            // "Showing 7 ticket(s)."
            summaryText.Inlines.Add(new Run
            {
                [!Run.TextProperty] = new Binding("FilteredCount"),
                FontWeight = FontWeight.SemiBold,
            });
            // Explicit space inlines are needed because adjacent runs are drawn with no gap
            // between them.
            summaryText.Inlines.Add(" ");
            summaryText.Inlines.Add(new Run { Text = "ticket(s)." });

            // Icon and sentence sit side by side, and the icon is vertically centred against the
            // text line.
            var summary = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Spacing = 8,
                Children =
                {
                    new Icon
                    {
                        // Icon names in this file are Material Design Icons keys resolved by the
                        // Projektanker icon control.
                        Value = "mdi-information-outline",
                        FontSize = 14,
                        Foreground = FindBrush(root, "RenraTorGreyBrush"),
                        VerticalAlignment = VerticalAlignment.Center,
                    },
                    summaryText,
                },
            };

            // The card occupies row 0 of the layout grid. Its inner stack fixes the top-to-bottom
            // order of the filter sections with 14 pixels between them.
            return new Border
            {
                [Grid.RowProperty] = 0,
                Classes = { "card" },
                Padding = new Thickness(20, 16),
                Margin = new Thickness(0, 0, 0, 12),
                Child = new StackPanel
                {
                    Spacing = 14,
                    Children =
                    {
                        header,
                        statusFilter,
                        selectionFilters,
                        createdRange,
                        completedRange,
                        keyword,
                        summary,
                    },
                },
            };
        }

        /// <summary>
        /// Builds row 1: a thin loading bar plus an error box and a status box. Each of these shows
        /// or hides on its own, so any mix of them can be visible at once.
        /// </summary>
        private static StackPanel BuildMessages()
        {
            // When all three children are hidden, the panel still keeps its 12-pixel bottom
            // margin.
            return new StackPanel
            {
                [Grid.RowProperty] = 1,
                Spacing = 8,
                Margin = new Thickness(0, 0, 0, 12),
                Children =
                {
                    new ProgressBar
                    {
                        // Indeterminate bar, 3 pixels tall, visible only while IsLoading is true.
                        // It shows activity, not progress.
                        [!Visual.IsVisibleProperty] = new Binding("IsLoading"),
                        IsIndeterminate = true,
                        Height = 3,
                    },
                    new Border
                    {
                        [!Visual.IsVisibleProperty] = new Binding("ErrorMessage") { Converter = StringConverters.IsNotNullOrEmpty },
                        Background = new ImmutableSolidColorBrush(0xFFFCEBEA),
                        BorderBrush = new ImmutableSolidColorBrush(0xFFF1B4B0),
                        BorderThickness = new Thickness(1),
                        CornerRadius = new CornerRadius(6),
                        Padding = new Thickness(12, 10),
                        Child = new TextBlock
                        {
                            [!TextBlock.TextProperty] = new Binding("ErrorMessage"),
                            Foreground = new ImmutableSolidColorBrush(0xFFB73127),
                            FontSize = 13,
                            TextWrapping = TextWrapping.Wrap,
                        },
                    },
                    new Border
                    {
                        [!Visual.IsVisibleProperty] = new Binding("StatusMessage") { Converter = StringConverters.IsNotNullOrEmpty },
                        Background = new ImmutableSolidColorBrush(0xFFE8F1F8),
                        BorderBrush = new ImmutableSolidColorBrush(0xFFB7CFE2),
                        BorderThickness = new Thickness(1),
                        CornerRadius = new CornerRadius(6),
                        Padding = new Thickness(12, 10),
                        Child = new TextBlock
                        {
                            [!TextBlock.TextProperty] = new Binding("StatusMessage"),
                            Foreground = new ImmutableSolidColorBrush(0xFF234E73),
                            FontSize = 13,
                        },
                    },
                },
            };
        }

        /// <summary>
        /// Builds row 2 by stacking the empty-state card and the ticket table in the same grid
        /// cell. One is bound to IsEmpty and the other to its negation, so exactly one of them is
        /// visible at any time.
        /// </summary>
        private static Grid BuildResults(TicketsPageView root)
        {
            // A centred card, at most 480 pixels wide, shown in place of the table when IsEmpty is
            // true.
            var emptyState = new Border
            {
                [!Visual.IsVisibleProperty] = new Binding("IsEmpty"),
                Classes = { "card" },
                Padding = new Thickness(40),
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
                MaxWidth = 480,
                Child = new StackPanel
                {
                    Spacing = 12,
                    HorizontalAlignment = HorizontalAlignment.Center,
                    Children =
                    {
                        new Border
                        {
                            // A 64-pixel square with a 32-pixel corner radius renders as a circle
                            // behind the icon.
                            Background = FindBrush(root, "RenraTorOffWhiteBrush"),
                            Width = 64,
                            Height = 64,
                            CornerRadius = new CornerRadius(32),
                            Child = new Icon
                            {
                                Value = "mdi-ticket-outline",
                                FontSize = 32,
                                Foreground = FindBrush(root, "RenraTorTealBrush"),
                                HorizontalAlignment = HorizontalAlignment.Center,
                                VerticalAlignment = VerticalAlignment.Center,
                            },
                        },
                        new TextBlock
                        {
                            Text = "No tickets match these filters",
                            FontSize = 15,
                            FontWeight = FontWeight.SemiBold,
                            Foreground = FindBrush(root, "RenraTorNavyBrush"),
                            HorizontalAlignment = HorizontalAlignment.Center,
                        },
                        new TextBlock
                        {
                            TextWrapping = TextWrapping.Wrap,
                            TextAlignment = TextAlignment.Center,
                            FontSize = 12,
                            Foreground = FindBrush(root, "RenraTorGreyBrush"),
                            Text = "Try checking additional statuses, widening the date range, or clearing the search box. Use Reset to start over.",
                        },
                    },
                },
            };

            // Uses the same column definition string as each row in BuildTaskTemplate. Because
            // both grids get the same width, the star columns split it in the same 3:2:2:1:1
            // proportions, and the headings line up with the cells.
            var headerColumns = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("3*,2*,2*,*,*,Auto"),
                Children =
                {
                    HeaderCell("TICKET", 0),
                    HeaderCell("CLIENT / PROJECT", 1),
                    HeaderCell("ASSIGNED", 2),
                    HeaderCell("STATUS", 3),
                    HeaderCell("PRIORITY", 4),
                    new TextBlock
                    {
                        [Grid.ColumnProperty] = 5,
                        Text = "",
                        Width = 110,
                    },
                },
            };

            // The "!" prefix in the binding path negates IsEmpty, making this the complement of
            // the empty-state card.
            var table = new Border
            {
                [!Visual.IsVisibleProperty] = new Binding("!IsEmpty"),
                Classes = { "card" },
                Padding = new Thickness(0),
                Child = new Grid
                {
                    RowDefinitions = new RowDefinitions("Auto,*"),
                    Children =
                    {
                        new Border
                        {
                            // Header band in row 0 with a 1-pixel bottom border. The list below
                            // takes the star row and scrolls independently of the header.
                            [Grid.RowProperty] = 0,
                            Background = FindBrush(root, "RenraTorOffWhiteBrush"),
                            BorderBrush = FindBrush(root, "RenraTorGreyLightBrush"),
                            BorderThickness = new Thickness(0, 0, 0, 1),
                            Padding = new Thickness(16, 10),
                            Child = headerColumns,
                        },
                        new ScrollViewer
                        {
                            [Grid.RowProperty] = 1,
                            Content = new ItemsControl
                            {
                                [!ItemsControl.ItemsSourceProperty] = new Binding("FilteredTasks"),
                                ItemTemplate = BuildTaskTemplate(),
                            },
                        },
                    },
                },
            };

            // Both children share the single default cell, so visibility alone decides which one
            // the user sees.
            return new Grid
            {
                [Grid.RowProperty] = 2,
                Children =
                {
                    emptyState,
                    table,
                },
            };
        }

        /// <summary>
        /// Shared by the status list and the tag flyout: each SelectableOption is drawn as a toggle
        /// button carrying a checkbox icon and its Label.
        /// </summary>
        private static IDataTemplate BuildOptionTemplate()
        {
            // IsChecked has no explicit Mode here, so it uses the property's default binding mode,
            // unlike the OneWay header toggles.
            return new FuncDataTemplate<SelectableOption>((option, _) => new ToggleButton
            {
                [!ToggleButton.IsCheckedProperty] = new Binding("IsSelected"),
                Content = new StackPanel
                {
                    Orientation = Orientation.Horizontal,
                    Spacing = 0,
                    Children =
                    {
                        new Icon
                        {
                            // The two icons are bound to IsSelected and its negation, so exactly
                            // one is visible, either the checked box or the empty box.
                            Value = "mdi-checkbox-marked",
                            FontSize = 12,
                            [!Visual.IsVisibleProperty] = new Binding("IsSelected"),
                        },
                        new Icon
                        {
                            Value = "mdi-checkbox-blank-outline",
                            FontSize = 12,
                            [!Visual.IsVisibleProperty] = new Binding("!IsSelected"),
                        },
                        new TextBlock
                        {
                            FontSize = 12,
                            VerticalAlignment = VerticalAlignment.Center,
                            Margin = new Thickness(4, 0, 0, 0),
                            [!TextBlock.TextProperty] = new Binding("Label"),
                        },
                    },
                },
            });
        }

        /// <summary>
        /// Builds one table row per PortalTask. Cell contents bind to the task's properties, and
        /// the action buttons reach back to the page's commands.
        /// </summary>
        private static IDataTemplate BuildTaskTemplate()
        {
            return new FuncDataTemplate<PortalTask>((task, _) => new Border
            {
                Child = new Grid
                {
                    ColumnDefinitions = new ColumnDefinitions("3*,2*,2*,*,*,Auto"),
                    Children =
                    {
                        new StackPanel
                        {
                            // Column 0 pairs an 8-pixel round swatch, coloured by SwatchBrush,
                            // with the ticket number.
                            [Grid.ColumnProperty] = 0,
                            Orientation = Orientation.Horizontal,
                            Spacing = 8,
                            Children =
                            {
                                new Border
                                {
                                    // Background comes from the task's brush property, so each row
                                    // can carry its own colour.
                                    [!Border.BackgroundProperty] = new Binding("SwatchBrush"),
                                    Width = 8,
                                    Height = 8,
                                    CornerRadius = new CornerRadius(4),
                                    VerticalAlignment = VerticalAlignment.Center,
                                },
                                new TextBlock
                                {
                                    [!TextBlock.TextProperty] = new Binding("TicketNumber"),
                                    FontSize = 11,
                                    Foreground = new ImmutableSolidColorBrush(0xFF717C69),
                                    VerticalAlignment = VerticalAlignment.Center,
                                },
                            },
                        },
                        new StackPanel
                        {
                            [Grid.ColumnProperty] = 1,
                            Spacing = 2,
                            Children =
                            {
                                new TextBlock
                                {
                                    // Title and subject line are each limited to one line and cut
                                    // with an ellipsis, so long text never changes the row height.
                                    [!TextBlock.TextProperty] = new Binding("Title"),
                                    FontSize = 13,
                                    FontWeight = FontWeight.SemiBold,
                                    Foreground = new ImmutableSolidColorBrush(0xFF17163F),
                                    TextTrimming = TextTrimming.CharacterEllipsis,
                                    MaxLines = 1,
                                },
                                new TextBlock
                                {
                                    [!TextBlock.TextProperty] = new Binding("SubjectLine"),
                                    FontSize = 11,
                                    Foreground = new ImmutableSolidColorBrush(0xFF717C69),
                                    TextTrimming = TextTrimming.CharacterEllipsis,
                                    MaxLines = 1,
                                },
                            },
                        },
                        new TextBlock
                        {
                            [Grid.ColumnProperty] = 2,
                            [!TextBlock.TextProperty] = new Binding("AssignedTeamMemberDisplay"),
                            FontSize = 12,
                            Foreground = new ImmutableSolidColorBrush(0xFF717C69),
                            [!ToolTip.TipProperty] = new Binding("AssigneeTooltip"),
                            [!Visual.IsVisibleProperty] = new Binding("AssignedTeamMemberDisplay") { Converter = StringConverters.IsNotNullOrEmpty },
                            TextTrimming = TextTrimming.CharacterEllipsis,
                        },
                        new Border
                        {
                            [Grid.ColumnProperty] = 3,
                            [!Border.BorderBrushProperty] = new Binding("StatusBrush"),
                            BorderThickness = new Thickness(1),
                            CornerRadius = new CornerRadius(8),
                            Padding = new Thickness(8, 3),
                            HorizontalAlignment = HorizontalAlignment.Stretch,
                            VerticalAlignment = VerticalAlignment.Center,
                            MaxWidth = 140,
                            Margin = new Thickness(0, 0, 8, 0),
                            [!ToolTip.TipProperty] = new Binding("Tooltip"),
                            Child = new TextBlock
                            {
                                [!TextBlock.TextProperty] = new Binding("StatusDisplay"),
                                [!TextBlock.ForegroundProperty] = new Binding("StatusBrush"),
                                FontSize = 10,
                                FontWeight = FontWeight.SemiBold,
                                TextTrimming = TextTrimming.CharacterEllipsis,
                            },
                        },
                        new Border
                        {
                            [Grid.ColumnProperty] = 4,
                            [!Border.BorderBrushProperty] = new Binding("PriorityBrush"),
                            BorderThickness = new Thickness(1),
                            CornerRadius = new CornerRadius(8),
                            Padding = new Thickness(8, 3),
                            HorizontalAlignment = HorizontalAlignment.Stretch,
                            VerticalAlignment = VerticalAlignment.Center,
                            MaxWidth = 130,
                            Margin = new Thickness(0, 0, 12, 0),
                            [!ToolTip.TipProperty] = new Binding("PriorityTooltip"),
                            Child = new TextBlock
                            {
                                [!TextBlock.TextProperty] = new Binding("PriorityDisplay"),
                                [!TextBlock.ForegroundProperty] = new Binding("PriorityBrush"),
                                FontSize = 10,
                                FontWeight = FontWeight.SemiBold,
                                TextTrimming = TextTrimming.CharacterEllipsis,
                            },
                        },
                        new StackPanel
                        {
                            [Grid.ColumnProperty] = 5,
                            Orientation = Orientation.Horizontal,
                            Spacing = 8,
                            HorizontalAlignment = HorizontalAlignment.Center,
                            Children =
                            {
                                new Button
                                {
                                    // Inside the template the DataContext is the PortalTask, so
                                    // the command is looked up on the DataContext of the nearest
                                    // ancestor ItemsControl, which is the list's inherited page
                                    // DataContext. The empty Binding passes the row's PortalTask
                                    // itself as the command parameter.
                                    [!Button.CommandProperty] = new Binding("DataContext.OpenTicketCommand")
                                    {
                                        RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(ItemsControl) },
                                    },
                                    [!Button.CommandParameterProperty] = new Binding(),
                                    [ToolTip.TipProperty] = "Open ticket",
                                    Padding = new Thickness(12, 6),
                                    Content = new Icon
                                    {
                                        Value = "mdi-arrow-top-right",
                                        FontSize = 14,
                                        Foreground = new ImmutableSolidColorBrush(0xFFC4B7CB),
                                    },
                                },
                                new Button
                                {
                                    [!Button.CommandProperty] = new Binding("DataContext.OpenInBrowserCommand")
                                    {
                                        RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(ItemsControl) },
                                    },
                                    [!Button.CommandParameterProperty] = new Binding(),
                                    [ToolTip.TipProperty] = "Open in browser",
                                    Padding = new Thickness(12, 6),
                                    Content = new Icon
                                    {
                                        Value = "mdi-open-in-new",
                                        FontSize = 14,
                                        Foreground = new ImmutableSolidColorBrush(0xFFC4B7CB),
                                    },
                                },
                            },
                        },
                    },
                },
            });
        }

        /// <summary>
        /// Produces the small caption above each filter control; its appearance comes from the
        /// "field-label" style class.
        /// </summary>
        private static TextBlock FieldLabel(string text)
        {
            return new TextBlock
            {
                Text = text,
                Classes = { "field-label" },
            };
        }

        /// <summary>
        /// Places a column heading in the given grid column and styles it through the "th" class.
        /// </summary>
        private static TextBlock HeaderCell(string text, int column)
        {
            return new TextBlock
            {
                [Grid.ColumnProperty] = column,
                Text = text,
                Classes = { "th" },
            };
        }

        /// <summary>
        /// Builds a labelled date picker in the given column, bound two-way to the property named
        /// by path. For example, ("FROM", "FilterCreatedFrom", 0) yields the left half of the
        /// created range.
        /// </summary>
        private static StackPanel DateField(string label, string path, int column)
        {
            return new StackPanel
            {
                [Grid.ColumnProperty] = column,
                Spacing = 4,
                Children =
                {
                    FieldLabel(label),
                    new CalendarDatePicker
                    {
                        [!CalendarDatePicker.SelectedDateProperty] = new Binding(path)
                        {
                            Mode = BindingMode.TwoWay,
                            Converter = DateTimeOffsetToDateTimeConverter.Instance,
                        },
                        HorizontalAlignment = HorizontalAlignment.Stretch,
                        Watermark = "Pick a date",
                    },
                },
            };
        }

        /// <summary>
        /// Resolves a brush by resource key at build time and returns null when nothing usable is
        /// found.
        /// </summary>
        private static IBrush? FindBrush(TicketsPageView root, string key)
        {
            // Searches the control and whatever resource scopes it can currently reach.
            if (root.TryFindResource(key, out var value))
            {
                // If the key exists but holds something other than an IBrush, the result is null
                // and the application lookup below is not tried.
                return value as IBrush;
            }

            // Second attempt against the application's own resources, for keys the first search
            // did not find.
            if (Application.Current is { } app && app.TryFindResource(key, out value))
            {
                return value as IBrush;
            }

            // Callers assign this null directly, which leaves the property at its default value.
            return null;
        }
    }
}
