/*
 * Builds the projects page entirely in code: a searchable grid of project cards, and a detail view
 * for one selected project with its summary, stats and task list. InitializeLayout first adds the
 * page's styles, then places the list and the detail in one grid cell. Bindings to the data
 * context decide which of the two shows. Every control binds by name to the data context (search
 * text, filters, commands, SelectedProject, Tasks, messages), so renaming any of those properties
 * breaks the page silently. Brushes come from application resources through AppResource and
 * ResourceBrush, looked up once when each control is built.
 */
using System;
using Avalonia;
using Avalonia.Animation;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.Styling;
using Projektanker.Icons.Avalonia;
using RenraTor.Desktop.Models.Portal;

namespace RenraTor.Desktop.Views.Pages;

public partial class ProjectsPageView : UserControl
{
    /// <summary>
    /// Sets up the whole visual tree of the view. It adds the styles, then builds Content from the
    /// list and detail builders, then gives the view its own name scope.
    /// </summary>
    private void InitializeLayout()
    {
        // Styles go in before Content is assigned, so the cards and task rows pick up their
        // classes from the first layout pass.
        AddStyles();

        // The grid has no row or column definitions, so the list and the detail share one cell and
        // overlap. Only one shows at a time because the list is bound to !HasSelectedProject and the
        // detail to HasSelectedProject.
        Content = new Grid
        {
            Margin = new Thickness(24, 24, 24, 24),
            Children =
            {
                BuildProjectList(),
                BuildProjectDetail()
            }
        };

        // The scope is created only after the tree is built and is completed straight away. None
        // of the controls built here set a Name, so nothing is registered in it.
        var nameScope = new NameScope();
        NameScope.SetNameScope(this, nameScope);
        nameScope.Complete();
    }

    private void AddStyles()
    {
        // A fully transparent brush, built once and shared by the card and task-row button styles
        // below.
        var transparent = new ImmutableSolidColorBrush(0x00FFFFFFu);

        // Removes the normal button look from project cards so only the card content shows. The
        // content stretches to the button's full width, and the cursor becomes a hand.
        Styles.Add(new Style(x => x.OfType<Button>().Class("project-card"))
        {
            Setters =
            {
                new Setter(TemplatedControl.BackgroundProperty, transparent),
                new Setter(TemplatedControl.BorderThicknessProperty, new Thickness(0)),
                new Setter(TemplatedControl.PaddingProperty, new Thickness(0)),
                new Setter(ContentControl.HorizontalContentAlignmentProperty, HorizontalAlignment.Stretch),
                new Setter(InputElement.CursorProperty, new Cursor(StandardCursorType.Hand))
            }
        });

        // Hover backgrounds are painted on the button template's ContentPresenter, not on the
        // button itself. This style therefore reaches into the template and keeps the presenter
        // transparent while the pointer is over a card.
        Styles.Add(new Style(x => x.OfType<Button>().Class("project-card").Class(":pointerover").Template().OfType<ContentPresenter>())
        {
            Setters =
            {
                new Setter(ContentPresenter.BackgroundProperty, transparent)
            }
        });

        // Gives the inner Border with class card a 150 ms transition on its box shadow. The shadow
        // set by the hover style below then fades in and fades out again when the pointer leaves.
        Styles.Add(new Style(x => x.OfType<Button>().Class("project-card").Descendant().OfType<Border>().Class("card"))
        {
            Setters =
            {
                new Setter(Animatable.TransitionsProperty, new Transitions
                {
                    new BoxShadowsTransition
                    {
                        // The transition only runs for the property named here, so it has to match
                        // the property that the hover style sets.
                        Property = Border.BoxShadowProperty,
                        Duration = TimeSpan.FromMilliseconds(150)
                    }
                })
            }
        });

        // While the pointer is over a project card, its inner card border gets a drop shadow. The
        // transition above animates the change between no shadow and this one.
        Styles.Add(new Style(x => x.OfType<Button>().Class("project-card").Class(":pointerover").Descendant().OfType<Border>().Class("card"))
        {
            Setters =
            {
                new Setter(Border.BoxShadowProperty, BoxShadows.Parse("0 8 24 0 #1A0E1430"))
            }
        });

        // Task rows get a 1 px bottom border only, so stacked rows show a single divider between
        // them. If the RenraTorGreyLightBrush resource is missing, AppResource returns null and
        // the divider has no brush.
        Styles.Add(new Style(x => x.OfType<Border>().Class("task-row"))
        {
            Setters =
            {
                new Setter(Border.BorderBrushProperty, AppResource("RenraTorGreyLightBrush")),
                new Setter(Border.BorderThicknessProperty, new Thickness(0, 0, 0, 1)),
                new Setter(Decorator.PaddingProperty, new Thickness(14, 12, 14, 12))
            }
        });

        // Makes the button that wraps each task row behave as a plain full-width row. There is no
        // background, border or padding, and the cursor becomes a hand.
        Styles.Add(new Style(x => x.OfType<Button>().Class("task-row-btn"))
        {
            Setters =
            {
                // Fluent buttons align left by default; the row spans the list.
                new Setter(Layoutable.HorizontalAlignmentProperty, HorizontalAlignment.Stretch),
                new Setter(TemplatedControl.BackgroundProperty, transparent),
                new Setter(TemplatedControl.BorderThicknessProperty, new Thickness(0)),
                new Setter(TemplatedControl.PaddingProperty, new Thickness(0)),
                new Setter(ContentControl.HorizontalContentAlignmentProperty, HorizontalAlignment.Stretch),
                new Setter(InputElement.CursorProperty, new Cursor(StandardCursorType.Hand))
            }
        });

        // Unlike project cards, task rows do show a hover background, taken from the
        // RenraTorOffWhiteBrush application resource.
        Styles.Add(new Style(x => x.OfType<Button>().Class("task-row-btn").Class(":pointerover").Template().OfType<ContentPresenter>())
        {
            Setters =
            {
                new Setter(ContentPresenter.BackgroundProperty, AppResource("RenraTorOffWhiteBrush"))
            }
        });
    }

    /// <summary>
    /// Builds the list view as three rows: a toolbar, a message stack and the scrolling project
    /// grid. The outer grid is visible only while HasSelectedProject is false.
    /// </summary>
    private Control BuildProjectList()
    {
        // This context object has the view as its root. Both the items-panel and item-template
        // builders below receive it, and every project card shares it.
        var services = new CompiledAvaloniaXaml.XamlIlContext.Context<ProjectsPageView>(null, [], "avares://RenraTor.Desktop/Views/Pages/ProjectsPageView.axaml") { RootObject = this };
        // In the toolbar, the search box takes the star column, so it gets all the width the four
        // Auto columns leave over.
        var toolbar = new Border
        {
            [Grid.RowProperty] = 0,
            Classes = { "card" },
            Padding = new Thickness(16, 12, 16, 12),
            Margin = new Thickness(0, 0, 0, 12),
            Child = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("*,Auto,Auto,Auto,Auto"),
                Children =
                {
                    new TextBox
                    {
                        // The two-way binding writes each edit back to SearchText on the data
                        // context. Filtering by search text happens there, not in this view.
                        [Grid.ColumnProperty] = 0,
                        [!TextBox.TextProperty] = new Binding("SearchText") { Mode = BindingMode.TwoWay },
                        Watermark = "Search project name or company...",
                        Margin = new Thickness(0, 0, 12, 0)
                    },
                    new ToggleSwitch
                    {
                        [Grid.ColumnProperty] = 1,
                        [!ToggleButton.IsCheckedProperty] = new Binding("ShowOpenProjectsOnly") { Mode = BindingMode.TwoWay },
                        OnContent = "Open only",
                        OffContent = "Open only",
                        [ToolTip.TipProperty] = "Hide complete and cancelled projects",
                        VerticalAlignment = VerticalAlignment.Center,
                        Margin = new Thickness(0, 0, 12, 0)
                    },
                    new Button
                    {
                        [Grid.ColumnProperty] = 2,
                        Classes = { "primary" },
                        Content = "Refresh",
                        [!Button.CommandProperty] = new Binding("RefreshCommand"),
                        Padding = new Thickness(14, 8, 14, 8)
                    },
                    new Button
                    {
                        [Grid.ColumnProperty] = 3,
                        Classes = { "primary" },
                        Margin = new Thickness(8, 0, 0, 0),
                        Padding = new Thickness(14, 8, 14, 8),
                        [!Button.CommandProperty] = new Binding("NewProjectCommand"),
                        [ToolTip.TipProperty] = "Create project",
                        Content = new StackPanel
                        {
                            Orientation = Orientation.Horizontal,
                            Spacing = 6,
                            Children =
                            {
                                new Icon { Value = "mdi-plus", FontSize = 14 },
                                new TextBlock { Text = "New project", FontSize = 12 }
                            }
                        }
                    },
                    new TextBlock
                    {
                        [Grid.ColumnProperty] = 4,
                        VerticalAlignment = VerticalAlignment.Center,
                        Margin = new Thickness(16, 0, 0, 0),
                        FontSize = 12,
                        Foreground = ResourceBrush("RenraTorGreyBrush"),
                        [!TextBlock.TextProperty] = new Binding("ProjectCountLabel")
                    }
                }
            }
        };

        // The message stack shows a loading bar, an error box and a status box. Each one collapses
        // when its bound value is false, null or empty, so in the idle case the stack takes no
        // height beyond its bottom margin.
        var messages = new StackPanel
        {
            [Grid.RowProperty] = 1,
            Spacing = 8,
            Margin = new Thickness(0, 0, 0, 12),
            Children =
            {
                new ProgressBar
                {
                    // IsLoading is bound straight to IsVisible with no converter, so it must be a
                    // bool on the data context.
                    [!Visual.IsVisibleProperty] = new Binding("IsLoading"),
                    IsIndeterminate = true,
                    Height = 3
                },
                new Border
                {
                    [!Visual.IsVisibleProperty] = new Binding("ErrorMessage") { Converter = StringConverters.IsNotNullOrEmpty },
                    Background = new ImmutableSolidColorBrush(0xFFFCEBEAu),
                    BorderBrush = new ImmutableSolidColorBrush(0xFFF1B4B0u),
                    BorderThickness = new Thickness(1),
                    CornerRadius = new CornerRadius(6),
                    Padding = new Thickness(12, 10, 12, 10),
                    Child = new TextBlock
                    {
                        [!TextBlock.TextProperty] = new Binding("ErrorMessage"),
                        Foreground = new ImmutableSolidColorBrush(0xFFB73127u),
                        FontSize = 13,
                        TextWrapping = TextWrapping.Wrap
                    }
                },
                new Border
                {
                    [!Visual.IsVisibleProperty] = new Binding("StatusMessage") { Converter = StringConverters.IsNotNullOrEmpty },
                    Background = new ImmutableSolidColorBrush(0xFFE8F1F8u),
                    BorderBrush = new ImmutableSolidColorBrush(0xFFB7CFE2u),
                    BorderThickness = new Thickness(1),
                    CornerRadius = new CornerRadius(6),
                    Padding = new Thickness(12, 10, 12, 10),
                    Child = new TextBlock
                    {
                        [!TextBlock.TextProperty] = new Binding("StatusMessage"),
                        Foreground = new ImmutableSolidColorBrush(0xFF234E73u),
                        FontSize = 13
                    }
                }
            }
        };

        // The project list fills the star row and scrolls on its own. The ItemsControl asks
        // ProjectsPageContentBuilder for its panel, and for one card per PortalProject. The
        // template lambda ignores both of its arguments, so each card reaches its project through
        // the DataContext that the item container gives it.
        var projects = new ScrollViewer
        {
            [Grid.RowProperty] = 2,
            Content = new ItemsControl
            {
                [!ItemsControl.ItemsSourceProperty] = new Binding("Projects"),
                ItemsPanel = new FuncTemplate<Panel?>(() => (Panel)ProjectsPageContentBuilder.BuildWrapPanel(services)),
                ItemTemplate = new FuncDataTemplate<PortalProject>((_, _) => (Control)ProjectsPageContentBuilder.BuildContent(services))
            }
        };

        // The leading ! negates the bound value, so the list hides as soon as a project is
        // selected. Rows Auto,Auto,* keep the toolbar and messages at their natural height and
        // give the rest to the project list.
        return new Grid
        {
            RowDefinitions = new RowDefinitions("Auto,Auto,*"),
            [!Visual.IsVisibleProperty] = new Binding("!HasSelectedProject"),
            Children = { toolbar, messages, projects }
        };
    }

    /// <summary>
    /// Builds the detail view as four rows: a header, a summary card, the task header and the task
    /// card. It is visible only while HasSelectedProject is true, the opposite of the list.
    /// </summary>
    private Control BuildProjectDetail()
    {
        // This is a separate context instance from the one in BuildProjectList, again with the
        // view as root. The task item template below uses it.
        var services = new CompiledAvaloniaXaml.XamlIlContext.Context<ProjectsPageView>(null, [], "avares://RenraTor.Desktop/Views/Pages/ProjectsPageView.axaml") { RootObject = this };
        // The empty star column between the back button and the right-hand stack pushes the ID and
        // edit button to the far right edge.
        var header = new Grid
        {
            [Grid.RowProperty] = 0,
            ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto"),
            Margin = new Thickness(0, 0, 0, 12),
            Children =
            {
                new Button
                {
                    // The back button binds to BackToListCommand. Going back to the list is left
                    // to that command, and no code here changes visibility directly.
                    [Grid.ColumnProperty] = 0,
                    Classes = { "outline" },
                    [!Button.CommandProperty] = new Binding("BackToListCommand"),
                    [ToolTip.TipProperty] = "Back to projects",
                    Content = new StackPanel
                    {
                        Orientation = Orientation.Horizontal,
                        Spacing = 8,
                        Children =
                        {
                            new Icon
                            {
                                // Icon names use the mdi- prefix of the icon package this file
                                // imports. A name the package doesn't know shows no glyph.
                                Value = "mdi-arrow-left",
                                FontSize = 18,
                                Foreground = ResourceBrush("RenraTorNavyBrush")
                            },
                            new TextBlock
                            {
                                Text = "Back to projects",
                                VerticalAlignment = VerticalAlignment.Center,
                                Foreground = ResourceBrush("RenraTorNavyBrush")
                            }
                        }
                    }
                },
                new StackPanel
                {
                    [Grid.ColumnProperty] = 2,
                    Orientation = Orientation.Horizontal,
                    Spacing = 12,
                    VerticalAlignment = VerticalAlignment.Center,
                    Children =
                    {
                        new TextBlock
                        {
                            // The group ID shows as small grey text next to the edit button. Like
                            // the other SelectedProject paths, it reads through the selected
                            // project on the data context.
                            [!TextBlock.TextProperty] = new Binding("SelectedProject.IntGroupId"),
                            FontSize = 10,
                            FontWeight = FontWeight.SemiBold,
                            Foreground = ResourceBrush("RenraTorGreyBrush"),
                            VerticalAlignment = VerticalAlignment.Center
                        },
                        new Button
                        {
                            Classes = { "primary" },
                            Padding = new Thickness(12, 6, 12, 6),
                            [!Button.CommandProperty] = new Binding("EditProjectCommand"),
                            [ToolTip.TipProperty] = "Edit project settings and members",
                            Content = new StackPanel
                            {
                                Orientation = Orientation.Horizontal,
                                Spacing = 6,
                                Children =
                                {
                                    new Icon { Value = "mdi-pencil", FontSize = 14 },
                                    new TextBlock { Text = "Edit project", FontSize = 12 }
                                }
                            }
                        }
                    }
                }
            }
        };

        // The percentage is built from two runs so that the bound number and the literal percent
        // sign stay separate. For example, Percentage 42 shows as 42%. This block is passed to
        // StatColumn in place of a StatValue.
        var progress = new TextBlock
        {
            FontSize = 13,
            FontWeight = FontWeight.SemiBold,
            Foreground = ResourceBrush("RenraTorNavyBrush"),
            Inlines = new InlineCollection
            {
                new Run { [!Run.TextProperty] = new Binding("SelectedProject.Percentage") },
                new Run { Text = "%" }
            }
        };

        // The summary card holds the project name, company, an optional short description, the
        // status and error badges, and a row of five stats.
        var summary = new Border
        {
            [Grid.RowProperty] = 1,
            Classes = { "card" },
            Padding = new Thickness(20, 20, 20, 20),
            Margin = new Thickness(0, 0, 0, 12),
            Child = new StackPanel
            {
                Spacing = 8,
                Children =
                {
                    new TextBlock
                    {
                        // The name wraps, because project names can exceed the card width at font
                        // size 22. The company line below it does not wrap.
                        [!TextBlock.TextProperty] = new Binding("SelectedProject.StrGroupName"),
                        FontSize = 22,
                        FontWeight = FontWeight.SemiBold,
                        Foreground = ResourceBrush("RenraTorNavyBrush"),
                        TextWrapping = TextWrapping.Wrap
                    },
                    new TextBlock
                    {
                        [!TextBlock.TextProperty] = new Binding("SelectedProject.StrCompany"),
                        FontSize = 13,
                        Foreground = ResourceBrush("RenraTorGreyBrush")
                    },
                    new TextBlock
                    {
                        [!TextBlock.TextProperty] = new Binding("SelectedProject.StrGroupShortDescription"),
                        FontSize = 12,
                        Foreground = ResourceBrush("RenraTorGreyBrush"),
                        TextWrapping = TextWrapping.Wrap,
                        [!Visual.IsVisibleProperty] = new Binding("SelectedProject.StrGroupShortDescription") { Converter = StringConverters.IsNotNullOrEmpty }
                    },
                    new Border
                    {
                        [!Visual.IsVisibleProperty] = new Binding("StatusMessage") { Converter = StringConverters.IsNotNullOrEmpty },
                        Background = new ImmutableSolidColorBrush(0xFFE8F1F8u),
                        CornerRadius = new CornerRadius(4),
                        Padding = new Thickness(8, 4, 8, 4),
                        HorizontalAlignment = HorizontalAlignment.Left,
                        Child = new TextBlock
                        {
                            [!TextBlock.TextProperty] = new Binding("StatusMessage"),
                            Foreground = new ImmutableSolidColorBrush(0xFF234E73u),
                            FontSize = 11
                        }
                    },
                    // Errors raised in detail view (task load, offline edit) show here; the list's
                    // message panel is hidden while a project is open.
                    new Border
                    {
                        [!Visual.IsVisibleProperty] = new Binding("ErrorMessage") { Converter = StringConverters.IsNotNullOrEmpty },
                        Background = new ImmutableSolidColorBrush(0xFFFCEBEAu),
                        CornerRadius = new CornerRadius(4),
                        Padding = new Thickness(8, 4, 8, 4),
                        HorizontalAlignment = HorizontalAlignment.Left,
                        Child = new TextBlock
                        {
                            [!TextBlock.TextProperty] = new Binding("ErrorMessage"),
                            Foreground = new ImmutableSolidColorBrush(0xFFB73127u),
                            FontSize = 11
                        }
                    },
                    new Grid
                    {
                        ColumnDefinitions = new ColumnDefinitions("*,*,*,*,*"),
                        Margin = new Thickness(0, 8, 0, 0),
                        Children =
                        {
                            StatColumn(0, "STATUS", StatValue("SelectedProject.Status")),
                            StatColumn(1, "TASKS", StatValue("SelectedProject.TotalTasks")),
                            StatColumn(2, "STAFF", StatValue("SelectedProject.IntStaff")),
                            StatColumn(3, "PROGRESS", progress),
                            StatColumn(4, "TARGET", StatValue("SelectedProjectTargetDisplay"))
                        }
                    }
                }
            }
        };

        // The task header combines a title with the live task count, an open-only filter and a
        // refresh button. The refresh button binds to the same RefreshCommand as the list toolbar.
        var tasksHeader = new Grid
        {
            [Grid.RowProperty] = 2,
            ColumnDefinitions = new ColumnDefinitions("*,Auto,Auto"),
            Margin = new Thickness(0, 0, 0, 8),
            Children =
            {
                new TextBlock
                {
                    // The task count run is bound to Tasks.Count. It follows the collection
                    // only if that collection raises change notifications.
                    [Grid.ColumnProperty] = 0,
                    VerticalAlignment = VerticalAlignment.Center,
                    FontSize = 13,
                    FontWeight = FontWeight.SemiBold,
                    Foreground = ResourceBrush("RenraTorNavyBrush"),
                    Inlines = new InlineCollection
                    {
                        new Run { Text = "Tasks" },
                        " ",
                        new Run { Text = "  " },
                        " ",
                        new Run
                        {
                            [!Run.TextProperty] = new Binding("Tasks.Count"),
                            FontWeight = FontWeight.Normal,
                            Foreground = ResourceBrush("RenraTorGreyBrush")
                        }
                    }
                },
                new ToggleSwitch
                {
                    [Grid.ColumnProperty] = 1,
                    [!ToggleButton.IsCheckedProperty] = new Binding("ShowOpenTasksOnly") { Mode = BindingMode.TwoWay },
                    OnContent = "Open only",
                    OffContent = "Open only",
                    [ToolTip.TipProperty] = "Hide completed and cancelled tasks",
                    VerticalAlignment = VerticalAlignment.Center,
                    Margin = new Thickness(0, 0, 12, 0)
                },
                new Button
                {
                    [Grid.ColumnProperty] = 2,
                    Classes = { "primary" },
                    Padding = new Thickness(12, 6, 12, 6),
                    [!Button.CommandProperty] = new Binding("RefreshCommand"),
                    Content = new StackPanel
                    {
                        Orientation = Orientation.Horizontal,
                        Spacing = 6,
                        Children =
                        {
                            new Icon { Value = "mdi-refresh", FontSize = 14 },
                            new TextBlock { Text = "Refresh", FontSize = 12 }
                        }
                    }
                }
            }
        };

        // The task card's grid has no rows, so the loading bar, the scrolling list and the
        // empty-state text overlap in one cell. The bar is top-aligned at 3 px, and the list's 4
        // px top margin keeps it clear of the first row. The empty text shows only when both
        // negated bindings are true, checked through BoolConverters.And. With Count 0 and no load
        // running it appears. With Count 3, !3 is false and it stays hidden. During a load it is
        // also hidden.
        var tasks = new Border
        {
            [Grid.RowProperty] = 3,
            Classes = { "card" },
            Padding = new Thickness(0),
            Child = new Grid
            {
                Children =
                {
                    new ProgressBar
                    {
                        // While tasks load, the indeterminate bar shows along the top edge of the
                        // card, above the task list.
                        [!Visual.IsVisibleProperty] = new Binding("IsLoadingTasks"),
                        IsIndeterminate = true,
                        Height = 3,
                        VerticalAlignment = VerticalAlignment.Top
                    },
                    new ScrollViewer
                    {
                        Margin = new Thickness(0, 4, 0, 0),
                        Content = new ItemsControl
                        {
                            [!ItemsControl.ItemsSourceProperty] = new Binding("Tasks"),
                            ItemTemplate = new FuncDataTemplate<PortalTask>((_, _) => (Control)XamlClosure_25.Build_3(services))
                        }
                    },
                    new TextBlock
                    {
                        [!TextBlock.TextProperty] = new Binding("EmptyTasksMessage"),
                        HorizontalAlignment = HorizontalAlignment.Center,
                        VerticalAlignment = VerticalAlignment.Center,
                        Foreground = ResourceBrush("RenraTorGreyBrush"),
                        FontSize = 12,
                        [!Visual.IsVisibleProperty] = new MultiBinding
                        {
                            Converter = BoolConverters.And,
                            Bindings =
                            {
                                new Binding("!IsLoadingTasks"),
                                new Binding("!Tasks.Count")
                            }
                        }
                    }
                }
            }
        };

        // The outer grid is bound to HasSelectedProject without negation, so exactly one of the
        // list and the detail is shown. Rows Auto,Auto,Auto,* give the remaining height to the
        // task card.
        return new Grid
        {
            RowDefinitions = new RowDefinitions("Auto,Auto,Auto,*"),
            [!Visual.IsVisibleProperty] = new Binding("HasSelectedProject"),
            Children = { header, summary, tasksHeader, tasks }
        };
    }

    /// <summary>
    /// Stacks a small grey label above the given value control and places the stack in the given
    /// column of the caller's five-column grid. The column index must be between 0 and 4 to land in
    /// its own cell.
    /// </summary>
    private static StackPanel StatColumn(int column, string label, Control value)
    {
        return new StackPanel
        {
            [Grid.ColumnProperty] = column,
            Children =
            {
                new TextBlock
                {
                    // The label is fixed text, unlike the value below it, which carries its own
                    // binding or inline runs.
                    Text = label,
                    FontSize = 9,
                    FontWeight = FontWeight.SemiBold,
                    Foreground = ResourceBrush("RenraTorGreyBrush")
                },
                value
            }
        };
    }

    /// <summary>
    /// Builds the standard bold navy value text for a stat, bound to the given path on the data
    /// context. For example, SelectedProject.TotalTasks shows the task count.
    /// </summary>
    private static TextBlock StatValue(string path)
    {
        return new TextBlock
        {
            [!TextBlock.TextProperty] = new Binding(path),
            FontSize = 13,
            FontWeight = FontWeight.SemiBold,
            Foreground = ResourceBrush("RenraTorNavyBrush")
        };
    }

    /// <summary>
    /// Looks up a resource for the application's current theme variant. It returns null when there
    /// is no running Application or when the key is not found, so callers end up with an unset
    /// brush rather than an exception.
    /// </summary>
    private static object? AppResource(string key)
    {
        return Application.Current is { } app && app.TryGetResource(key, app.ActualThemeVariant, out var value)
            ? value
            : null;
    }

    /// <summary>
    /// The as cast also turns a resource that exists but is not a brush into null, so the control
    /// keeps its default foreground.
    /// </summary>
    private static IBrush? ResourceBrush(string key) => AppResource(key) as IBrush;
}
