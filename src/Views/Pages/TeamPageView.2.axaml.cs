/*
 * Builds the team page's visual tree in code and sets it as the control's Content. BuildLayout
 * makes a root grid with a status strip in row 0, and in row 2 either a tabbed team view or a
 * member detail view. Every data-driven part is wired to the DataContext by binding path, so apart
 * from the static error brushes the view keeps no state of its own. Shared helpers build table
 * cards, list cards and stat tiles, and each list is paired with an empty-state label bound to the
 * same collection's Count. Class styles for tiles are registered first, and theme brushes are
 * looked up from application resources each time a helper runs.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.Styling;
using Projektanker.Icons.Avalonia;
using RenraTor.Desktop.Models.Portal;
using RenraTor.Desktop.ViewModels.Pages;

namespace RenraTor.Desktop.Views.Pages
{
    public partial class TeamPageView : UserControl
    {
        /// <summary>
        /// These three brushes are parsed once per type and shared by every instance; the error
        /// banner and the past-due tile both use them.
        /// </summary>
        private static readonly IBrush ErrorBackgroundBrush = new ImmutableSolidColorBrush(Color.Parse("#FCEBEA"));
        private static readonly IBrush ErrorBorderBrush = new ImmutableSolidColorBrush(Color.Parse("#F1B4B0"));
        private static readonly IBrush ErrorTextBrush = new ImmutableSolidColorBrush(Color.Parse("#B73127"));

        private void BuildLayout()
        {
            // The styles go into this control's own Styles, so they reach the tiles created
            // further down as descendants.
            AddStyles();

            // Row 0 holds the status strip and row 2 takes all remaining height; nothing in this
            // method places a child in row 1.
            var root = new Grid
            {
                RowDefinitions = new RowDefinitions("Auto,Auto,*"),
                Margin = new Thickness(24)
            };

            var statusPanel = new StackPanel { Spacing = 8, Margin = new Thickness(0, 0, 0, 8) };
            Grid.SetRow(statusPanel, 0);

            var loadingBar = new ProgressBar { IsIndeterminate = true, Height = 3 };
            // This bar appears only while IsLoading is true. The detail view has its own bar tied
            // to IsLoadingMember.
            loadingBar.Bind(IsVisibleProperty, new Binding("IsLoading"));
            statusPanel.Children.Add(loadingBar);

            // The banner text and the banner's visibility both bind to ErrorMessage, but on their
            // own terms: the text shows whatever the value is, while visibility uses the converter
            // below.
            var errorText = new TextBlock { Foreground = ErrorTextBrush, FontSize = 13 };
            errorText.Bind(TextBlock.TextProperty, new Binding("ErrorMessage"));
            var errorBorder = new Border
            {
                Background = ErrorBackgroundBrush,
                BorderBrush = ErrorBorderBrush,
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(6),
                Padding = new Thickness(12, 10),
                Child = errorText
            };
            // The banner shows only when ErrorMessage is neither null nor empty, so clearing the
            // message to "" hides it just as null does.
            errorBorder.Bind(IsVisibleProperty, new Binding("ErrorMessage") { Converter = StringConverters.IsNotNullOrEmpty });
            statusPanel.Children.Add(errorBorder);
            root.Children.Add(statusPanel);

            var teamView = new Grid();
            // The team view and the member detail both sit in row 2. Which one appears depends
            // only on IsOverview and HasMember, so both overlap if both flags
            // are true.
            Grid.SetRow(teamView, 2);
            teamView.Bind(IsVisibleProperty, new Binding("IsOverview"));

            var tabs = new TabControl { Padding = new Thickness(0) };
            // The binding is TwoWay, so a tab the user clicks writes back to SelectedTabIndex and
            // a change in the view model switches the tab. Indices follow the Add order below: 0
            // is the overview and 1 is work in progress.
            tabs.Bind(TabControl.SelectedIndexProperty, new Binding("SelectedTabIndex") { Mode = BindingMode.TwoWay });
            tabs.Items.Add(BuildOverviewTab());
            tabs.Items.Add(BuildWorkInProgressTab());
            teamView.Children.Add(tabs);
            root.Children.Add(teamView);

            // The detail grid sets its own row and visibility inside BuildMemberDetail, so it is
            // added here without further setup.
            root.Children.Add(BuildMemberDetail());

            Content = root;
        }

        private void AddStyles()
        {
            // Each brush is resolved once, when its style is built. If a resource key is missing,
            // AppBrush returns null and that null becomes the setter's value.
            Styles.Add(new Style(x => x.OfType<Border>().Class("tile"))
            {
                Setters =
                {
                    new Setter(Border.BackgroundProperty, AppBrush("RenraTorOffWhiteBrush")),
                    new Setter(Border.BorderBrushProperty, AppBrush("RenraTorGreyLightBrush")),
                    new Setter(Border.BorderThicknessProperty, new Thickness(1)),
                    new Setter(Border.CornerRadiusProperty, new CornerRadius(6)),
                    new Setter(Decorator.PaddingProperty, new Thickness(12, 8)),
                    new Setter(Layoutable.MarginProperty, new Thickness(0, 0, 0, 8))
                }
            });

            Styles.Add(new Style(x => x.OfType<TextBlock>().Class("tileLabel"))
            {
                Setters =
                {
                    new Setter(TextBlock.FontSizeProperty, 11d),
                    new Setter(TextBlock.ForegroundProperty, AppBrush("RenraTorGreyBrush"))
                }
            });

            Styles.Add(new Style(x => x.OfType<TextBlock>().Class("tileValue"))
            {
                Setters =
                {
                    new Setter(TextBlock.FontSizeProperty, 18d),
                    new Setter(TextBlock.FontWeightProperty, FontWeight.SemiBold),
                    new Setter(TextBlock.ForegroundProperty, AppBrush("RenraTorNavyBrush"))
                }
            });
        }

        private TabItem BuildOverviewTab()
        {
            var titleRow = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("*,Auto"),
                Margin = new Thickness(0, 0, 0, 12)
            };
            Grid.SetRow(titleRow, 0);

            titleRow.Children.Add(new TextBlock
            {
                Text = "Team Performance Overview",
                FontSize = 18,
                FontWeight = FontWeight.SemiBold,
                Foreground = AppBrush("RenraTorNavyBrush"),
                VerticalAlignment = VerticalAlignment.Center
            });

            var refreshButton = new Button { Content = "Refresh", Padding = new Thickness(14, 8) };
            Grid.SetColumn(refreshButton, 1);
            refreshButton.Classes.Add("primary");
            refreshButton.Bind(Button.CommandProperty, new Binding("RefreshCommand"));
            titleRow.Children.Add(refreshButton);

            // The spec has nine columns. Column 0 is a fixed 40-pixel column with no header text,
            // and labels go in columns 1 to 8. Star widths share what is left in proportion, so
            // 1.6* gets twice the width of 0.8*.
            var header = CreateTableHeader("40,1.6*,0.8*,0.6*,0.6*,0.6*,2*,1.6*,1.6*",
                (1, "TEAM MEMBER"),
                (2, "WORKLOAD"),
                (3, "FOCUS"),
                (4, "PINNED"),
                (5, "OPEN"),
                (6, "MOST IMPORTANT TASK"),
                (7, "LAST WEEK"),
                (8, "CURRENT WEEK"));

            // FuncDataTemplate ignores both of its arguments. Each row gets its data through the
            // DataContext that ItemsControl gives the item's container, and the template matches
            // only PortalTeamSummary items.
            var card = CreateTableCard(header, "No team activity available.", "Members",
                new FuncDataTemplate<PortalTeamSummary>((_, _) => BuildTeamSummaryRow()));
            Grid.SetRow(card, 1);

            // The title row sizes to its content and the table card fills the rest. The 12-pixel
            // top margin separates the content from the tab strip.
            var content = new Grid
            {
                RowDefinitions = new RowDefinitions("Auto,*"),
                Margin = new Thickness(0, 12, 0, 0),
                Children = { titleRow, card }
            };

            return new TabItem { Header = "Team Overview", Content = content };
        }

        private TabItem BuildWorkInProgressTab()
        {
            // Here the header columns are 0 to 2. The trailing fixed 40-pixel column has no label.
            var header = CreateTableHeader("1.5*,3*,1.2*,40",
                (0, "TEAM MEMBER"),
                (1, "TASK"),
                (2, "WORK TIME"));

            var card = CreateTableCard(header, "No work in progress.", "WorkInProgress",
                new FuncDataTemplate<PortalWorkInProgress>((_, _) => BuildWorkInProgressRow()));
            // CreateTableCard sets no margin, so the gap below the tab strip is added here. The
            // overview tab gets the same gap from its content grid instead.
            card.Margin = new Thickness(0, 12, 0, 0);

            var tab = new TabItem { Content = card };
            // The header is bound instead of fixed text, so the view model can change the tab's
            // label.
            tab.Bind(TabItem.HeaderProperty, new Binding("WorkInProgressHeader"));
            return tab;
        }

        /// <summary>
        /// The column string is parsed into ColumnDefinitions, and each (Column, Text) pair becomes
        /// a "th"-classed TextBlock in that column. Columns with no pair stay empty. The header is
        /// pinned to row 0 of the card grid that CreateTableCard builds.
        /// </summary>
        private static Border CreateTableHeader(string columns, params (int Column, string Text)[] cells)
        {
            var grid = new Grid { ColumnDefinitions = new ColumnDefinitions(columns) };
            foreach (var (column, text) in cells)
            {
                var cell = new TextBlock { Text = text };
                Grid.SetColumn(cell, column);
                cell.Classes.Add("th");
                grid.Children.Add(cell);
            }

            var header = new Border
            {
                Background = AppBrush("RenraTorOffWhiteBrush"),
                BorderBrush = AppBrush("RenraTorGreyLightBrush"),
                BorderThickness = new Thickness(0, 0, 0, 1),
                Padding = new Thickness(16, 10),
                Child = grid
            };
            Grid.SetRow(header, 0);
            return header;
        }

        /// <summary>
        /// The card grid has two rows: the header at the top, and the empty label and the scroller
        /// overlaid in row 1. An empty list takes no space, so only the label is seen.
        /// </summary>
        private static Border CreateTableCard(Border header, string emptyText, string itemsPath, IDataTemplate itemTemplate)
        {
            var emptyLabel = new TextBlock
            {
                Text = emptyText,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
                Foreground = AppBrush("RenraTorGreyBrush")
            };
            Grid.SetRow(emptyLabel, 1);
            // The "!" operator negates the Count as a boolean. With Count 0 the label is visible;
            // with Count 3, !3 is false and the label hides.
            emptyLabel.Bind(IsVisibleProperty, new Binding("!" + itemsPath + ".Count"));

            var list = new ItemsControl { ItemTemplate = itemTemplate };
            // The list and the empty label bind to the same path, so both follow the same
            // collection.
            list.Bind(ItemsControl.ItemsSourceProperty, new Binding(itemsPath));

            var scroller = new ScrollViewer { Content = list };
            Grid.SetRow(scroller, 1);

            var card = new Border
            {
                Padding = new Thickness(0),
                Child = new Grid
                {
                    RowDefinitions = new RowDefinitions("Auto,*"),
                    Children = { header, emptyLabel, scroller }
                }
            };
            card.Classes.Add("card");
            return card;
        }

        /// <summary>
        /// The detail view has three rows: a title bar, a loading bar and the body. It sits in the
        /// root's row 2 and shows only while HasMember is true.
        /// </summary>
        private Grid BuildMemberDetail()
        {
            var detail = new Grid { RowDefinitions = new RowDefinitions("Auto,Auto,*") };
            Grid.SetRow(detail, 2);
            detail.Bind(IsVisibleProperty, new Binding("HasMember"));

            var backButton = new Button
            {
                Content = new Icon
                {
                    Value = "mdi-chevron-left",
                    FontSize = 22,
                    Foreground = AppBrush("RenraTorNavyBrush")
                }
            };
            backButton.Classes.Add("iconbtn");
            // The back button and the refresh button both reach the view model only through
            // commands bound by name.
            backButton.Bind(Button.CommandProperty, new Binding("BackToTeamCommand"));
            ToolTip.SetTip(backButton, "Back to team");

            var memberName = new TextBlock
            {
                FontSize = 20,
                FontWeight = FontWeight.SemiBold,
                Foreground = AppBrush("RenraTorNavyBrush"),
                VerticalAlignment = VerticalAlignment.Center
            };
            memberName.Bind(TextBlock.TextProperty, new Binding("SelectedMember.UserName"));

            var titleBar = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Spacing = 8,
                Margin = new Thickness(0, 0, 0, 12),
                Children = { backButton, memberName }
            };
            Grid.SetRow(titleBar, 0);
            detail.Children.Add(titleBar);

            var detailLoadingBar = new ProgressBar
            {
                IsIndeterminate = true,
                Height = 3,
                Margin = new Thickness(0, 0, 0, 8)
            };
            Grid.SetRow(detailLoadingBar, 1);
            detailLoadingBar.Bind(IsVisibleProperty, new Binding("IsLoadingMember"));
            detail.Children.Add(detailLoadingBar);

            // The left column takes the remaining width. The right column of stat tiles is fixed
            // at 260 pixels and has its own scroller, so each side scrolls on its own.
            var body = new Grid { ColumnDefinitions = new ColumnDefinitions("*,260") };
            Grid.SetRow(body, 2);

            var leftScroller = new ScrollViewer
            {
                Margin = new Thickness(0, 0, 12, 0),
                Content = new StackPanel
                {
                    Spacing = 12,
                    Children =
                    {
                        CreateListCard("Lifetime Hours Spent per Activity", "No logged activity.", "MemberActivity",
                            new FuncDataTemplate<ActivityHoursBar>((_, _) => BuildActivityHoursBarItem())),
                        CreateListCard("Focus Tasks", "No focus tasks.", "MemberFocusTasks",
                            new FuncDataTemplate<PortalTask>((_, _) => BuildFocusTaskRow()))
                    }
                }
            };
            Grid.SetColumn(leftScroller, 0);
            body.Children.Add(leftScroller);

            var activityTitle = CreateSectionTitle("Work Activity");
            activityTitle.Margin = new Thickness(0, 0, 0, 8);

            var workloadTitle = CreateSectionTitle("Workload");
            workloadTitle.Margin = new Thickness(0, 8, 0, 8);

            // Past Due gets the error text colour through CreateTile. Background and border are
            // set here as local values, and local values take precedence over the "tile" style's
            // setters.
            var pastDueTile = CreateTile("Past Due", StatBinding("PastDue"), ErrorTextBrush);
            pastDueTile.Background = ErrorBackgroundBrush;
            pastDueTile.BorderBrush = ErrorBorderBrush;

            var rightScroller = new ScrollViewer
            {
                Content = new StackPanel
                {
                    Children =
                    {
                        activityTitle,
                        CreateTile("Lifetime Hours", new Binding("LifetimeHours")),
                        CreateTile("This Week", StatBinding("HoursThisWeek")),
                        CreateTile("Work This Month", StatBinding("HoursThisMonth")),
                        CreateTile("Work Last Month", StatBinding("HoursLastMonth")),
                        workloadTitle,
                        CreateTile("Open Tasks", StatBinding("OpenTasks")),
                        CreateTile("Due This Week", StatBinding("DueThisWeek")),
                        CreateTile("Due Next Week", StatBinding("DueNextWeek")),
                        pastDueTile
                    }
                }
            };
            Grid.SetColumn(rightScroller, 1);
            body.Children.Add(rightScroller);

            detail.Children.Add(body);
            return detail;
        }

        /// <summary>
        /// The card stacks a title, the empty-state label and the list vertically. Unlike
        /// CreateTableCard it has no scroller, because it sits inside the detail view's left
        /// scroller.
        /// </summary>
        private static Border CreateListCard(string title, string emptyText, string itemsPath, IDataTemplate itemTemplate)
        {
            var emptyLabel = new TextBlock
            {
                Text = emptyText,
                Foreground = AppBrush("RenraTorGreyBrush"),
                FontSize = 12
            };
            // The same negated-Count trick as in CreateTableCard: the label shows when the
            // collection has zero items.
            emptyLabel.Bind(IsVisibleProperty, new Binding("!" + itemsPath + ".Count"));

            var list = new ItemsControl { ItemTemplate = itemTemplate };
            list.Bind(ItemsControl.ItemsSourceProperty, new Binding(itemsPath));

            var card = new Border
            {
                Padding = new Thickness(16),
                Child = new StackPanel
                {
                    Spacing = 8,
                    Children = { CreateSectionTitle(title), emptyLabel, list }
                }
            };
            card.Classes.Add("card");
            return card;
        }

        private static TextBlock CreateSectionTitle(string text)
        {
            return new TextBlock
            {
                Text = text,
                FontSize = 14,
                FontWeight = FontWeight.SemiBold,
                Foreground = AppBrush("RenraTorNavyBrush")
            };
        }

        /// <summary>
        /// The label and value texts get the tileLabel and tileValue classes. A non-null
        /// valueForeground is set as a local value, so it overrides the style's navy; passing null
        /// leaves the styled colour in place.
        /// </summary>
        private static Border CreateTile(string label, Binding valueBinding, IBrush valueForeground = null)
        {
            var labelText = new TextBlock { Text = label };
            labelText.Classes.Add("tileLabel");

            var valueText = new TextBlock();
            valueText.Classes.Add("tileValue");
            if (valueForeground != null)
            {
                valueText.Foreground = valueForeground;
            }
            valueText.Bind(TextBlock.TextProperty, valueBinding);

            var tile = new Border
            {
                Child = new StackPanel { Children = { labelText, valueText } }
            };
            tile.Classes.Add("tile");
            return tile;
        }

        /// <summary>
        /// Every tile stat binds under MemberStats. If the path cannot resolve, for example while
        /// MemberStats is null before a member loads, the tile shows "—" in place of a value.
        /// </summary>
        private static Binding StatBinding(string property)
        {
            return new Binding("MemberStats." + property) { FallbackValue = "—" };
        }

        /// <summary>
        /// The method returns null when there is no current Application, when the key is not found,
        /// or when the resource is not an IBrush. The brush is fetched once at call time, so
        /// controls keep that instance even if the resource is replaced later.
        /// </summary>
        private static IBrush AppBrush(string key)
        {
            object value = null;
            Application.Current?.TryFindResource(key, out value);
            return value as IBrush;
        }
    }
}
