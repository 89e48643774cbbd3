/*
 * Builds the whole AI Studio page as a control tree in code, with no markup loaded: a page-level
 * error banner above a tab control holding Chat, Scheduled Jobs and Media tabs. PopulateLayout
 * adds the markdown colour styles to the view first, then assigns the grid as Content, then gives
 * the view a new, completed name scope. Each Build method returns one detached subtree that places
 * itself in its parent grid through attached Grid.Row or Grid.Column values. Every changing value
 * is a binding by path string against the inherited DataContext, so a renamed view-model property
 * is not caught at compile time and that binding simply fails to resolve. The service provider is
 * passed down only to reach the item templates of the four lists, and the two constants are the
 * only state the methods share.
 */
using System;
using System.Collections.Generic;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.Styling;
using ColorTextBlock.Avalonia;
using Markdown.Avalonia;
using RenraTor.Desktop.Models.Portal;
using RenraTor.Desktop.ViewModels.Pages;
using Icon = Projektanker.Icons.Avalonia.Icon;

namespace RenraTor.Desktop.Views.Pages {
    public partial class AiStudioPageView : UserControl {
        /// <summary>
        /// Resource key for secondary text: section headers, the module and token lines, and list
        /// captions. It is looked up through DynamicResourceExtension, so the brush follows any
        /// later change to that resource instead of being read once.
        /// </summary>
        private const string GreyBrushKey = "RenraTorGreyBrush";
        /// <summary>
        /// Packed ARGB value handed to ImmutableSolidColorBrush by ForegroundStyle. Every markdown
        /// text style in AddMarkdownStyles uses this one value, so changing it recolours body text
        /// and all heading levels together.
        /// </summary>
        private const uint MarkdownTextColor = 4279900698u;

        /// <summary>
        /// Fills the given view and keeps no state of its own; all work goes through the static
        /// builders. The serviceProvider argument is only forwarded to BuildChatTab,
        /// BuildScheduledJobsTab and BuildMediaTab, which need it for their item templates.
        /// </summary>
        private static void PopulateLayout(IServiceProvider serviceProvider, AiStudioPageView view) {
            // The styles go into view.Styles, so they reach only controls inside this view, and
            // among those only controls under a MarkdownScrollViewer that carries the ai-markdown
            // class.
            AddMarkdownStyles(view);

            // Row 0 is Auto and holds the banner, and row 1 is star and holds the tabs. An
            // invisible control takes no layout space, so while the banner is hidden its row,
            // margin included, shrinks to zero and the tabs get the full height.
            view.Content = new Grid
            {
                RowDefinitions = new RowDefinitions("Auto,*"),
                Margin = new Thickness(16),
                Children =
                {
                    new Border
                    {
                        // The leading ! on an AvaloniaProperty makes the initializer index bind
                        // the property instead of setting a value.
                        // StringConverters.IsNotNullOrEmpty yields false for null and for "", so
                        // an empty ErrorMessage hides the banner the same way null does.
                        [Grid.RowProperty] = 0,
                        [!Visual.IsVisibleProperty] = new Binding("ErrorMessage") { Converter = StringConverters.IsNotNullOrEmpty },
                        Background = new ImmutableSolidColorBrush(4294765546u),
                        BorderBrush = new ImmutableSolidColorBrush(4294030512u),
                        BorderThickness = new Thickness(1),
                        CornerRadius = new CornerRadius(6),
                        Padding = new Thickness(12, 10, 12, 10),
                        Margin = new Thickness(0, 0, 0, 12),
                        Child = new TextBlock
                        {
                            [!TextBlock.TextProperty] = new Binding("ErrorMessage"),
                            Foreground = new ImmutableSolidColorBrush(4290195751u),
                            FontSize = 13
                        }
                    },
                    new TabControl
                    {
                        [Grid.RowProperty] = 1,
                        Padding = new Thickness(0),
                        Items =
                        {
                            BuildChatTab(serviceProvider),
                            BuildScheduledJobsTab(serviceProvider),
                            BuildMediaTab(serviceProvider)
                        }
                    }
                }
            };

            // A fresh name scope is created, and no names are ever registered in it.
            var nameScope = new NameScope();
            // Attaching the scope to the view makes the view the root for name lookups among its
            // descendants.
            NameScope.SetNameScope(view, nameScope);
            // Complete is called at once with nothing registered, so a lookup by name through this
            // scope finds nothing.
            nameScope.Complete();
        }

        /// <summary>
        /// Adds ten styles to the view: seven for CTextBlock foregrounds, two for TextBlock
        /// foregrounds and one for code-block borders. All the foreground styles use the same
        /// MarkdownTextColor, so the heading styles give the same colour as the class-free ones and
        /// differ only in that their selector also names a Heading class.
        /// </summary>
        private static void AddMarkdownStyles(AiStudioPageView view) {
            // The class-free selector matches every CTextBlock at any depth below an ai-markdown
            // viewer, headings included.
            view.Styles.Add(ForegroundStyle(MarkdownDescendant<CTextBlock>(), CTextBlock.ForegroundProperty));
            // Levels run from 1 to 6 inclusive, giving Heading1 through Heading6. For level 3 the
            // selector reads MarkdownScrollViewer.ai-markdown CTextBlock.Heading3.
            for (int level = 1; level <= 6; level++) {
                // For CTextBlock, each heading level is added as its own separate style.
                view.Styles.Add(ForegroundStyle(MarkdownDescendant<CTextBlock>("Heading" + level), CTextBlock.ForegroundProperty));
            }

            // Same as the first style, but it targets plain TextBlock and sets
            // TextBlock.ForegroundProperty.
            view.Styles.Add(ForegroundStyle(MarkdownDescendant<TextBlock>(), TextBlock.ForegroundProperty));

            // Unlike the CTextBlock loop above, the TextBlock heading selectors are collected
            // first and merged into a single style.
            var headings = new List<Selector>();
            for (int level = 1; level <= 6; level++) {
                headings.Add(MarkdownDescendant<TextBlock>("Heading" + level));
            }
            // Selectors.Or matches an element when any of the six selectors matches, so this one
            // style has the same effect as six separate ones.
            view.Styles.Add(ForegroundStyle(Selectors.Or(headings), TextBlock.ForegroundProperty));

            // Targets Border elements with class CodeBlock inside the markdown viewer.
            var codeBlock = new Style { Selector = MarkdownDescendant<Border>("CodeBlock") };
            // The brushes are created once and shared by every code block the style matches;
            // immutable brushes cannot change after creation.
            codeBlock.Setters.Add(new Setter(Border.BackgroundProperty, new ImmutableSolidColorBrush(4293257195u)));
            // No BorderThickness setter is added, so this brush is drawn only where the matched
            // Border's thickness is non-zero.
            codeBlock.Setters.Add(new Setter(Border.BorderBrushProperty, new ImmutableSolidColorBrush(4291547350u)));
            codeBlock.Setters.Add(new Setter(Border.CornerRadiusProperty, new CornerRadius(4)));
            // Added last; it targets Border rather than a text type, so it does not overlap the
            // foreground styles.
            view.Styles.Add(codeBlock);
        }

        /// <summary>
        /// Builds a selector chain read left to right: a MarkdownScrollViewer with the ai-markdown
        /// class, then descendants at any depth, then an element of type T.
        /// </summary>
        private static Selector MarkdownDescendant<T>(string? className = null) where T : StyledElement {
            // Passing null as the previous selector starts a new chain. Descendant matches at any
            // depth, not only direct children.
            Selector selector = Selectors.OfType<MarkdownScrollViewer>(null).Class("ai-markdown").Descendant().OfType<T>();
            // A null className returns the chain unchanged. Any other value appends a class test,
            // so "Heading1" limits the match to elements that carry that class.
            return className is null ? selector : selector.Class(className);
        }

        /// <summary>
        /// Wraps one setter in a style for the given selector. The caller supplies the property
        /// because the same colour is set on both CTextBlock and TextBlock foregrounds.
        /// </summary>
        private static Style ForegroundStyle(Selector selector, AvaloniaProperty property) {
            var style = new Style { Selector = selector };
            // Each style gets its own brush instance, all built from the same MarkdownTextColor.
            style.Setters.Add(new Setter(property, new ImmutableSolidColorBrush(MarkdownTextColor)));
            return style;
        }

        /// <summary>
        /// Caption above groups in the configuration pane: size 10 and semibold, with its
        /// foreground taken from the GreyBrushKey resource so it matches the other secondary text.
        /// The callers pass text that is already upper case; the method does not change case.
        /// </summary>
        private static TextBlock SectionHeader(string text) {
            return new TextBlock
            {
                Text = text,
                FontSize = 10,
                FontWeight = FontWeight.SemiBold,
                [!TextBlock.ForegroundProperty] = new DynamicResourceExtension(GreyBrushKey)
            };
        }

        /// <summary>
        /// Label placed above each input. It sets no foreground, so it uses whatever foreground it
        /// inherits.
        /// </summary>
        private static TextBlock FieldLabel(string text) {
            return new TextBlock
            {
                Text = text,
                FontSize = 11,
                FontWeight = FontWeight.SemiBold
            };
        }

        /// <summary>
        /// IsChecked is bound two-way to the named path, so ticking the box writes straight to the
        /// DataContext, and a change there ticks or unticks the box. The caller gives both the
        /// visible text and the property name, and nothing checks that they belong together.
        /// </summary>
        private static CheckBox ContextCheckBox(string text, string path) {
            return new CheckBox
            {
                Content = text,
                [!ToggleButton.IsCheckedProperty] = new Binding(path) { Mode = BindingMode.TwoWay }
            };
        }

        /// <summary>
        /// Three-column grid: a fixed 280-pixel configuration pane, a star conversation column that
        /// takes the remaining width, and a fixed 280-pixel threads pane. Each pane sets its own
        /// Grid.Column, so their order in Children does not decide where they sit.
        /// </summary>
        private static TabItem BuildChatTab(IServiceProvider serviceProvider) {
            return new TabItem
            {
                Header = "Chat",
                Content = new Grid
                {
                    ColumnDefinitions = new ColumnDefinitions("280,*,280"),
                    Margin = new Thickness(0, 12, 0, 0),
                    Children =
                    {
                        BuildConfigurationPane(),
                        BuildConversationPane(serviceProvider),
                        BuildThreadsPane(serviceProvider)
                    }
                }
            };
        }

        /// <summary>
        /// Left pane with the engine and response-style pickers, free-text instructions and the
        /// context-source toggles. Every input is a two-way binding, so the pane holds no values of
        /// its own. The ComboBoxes take their choices from AiEngines and ResponseStyles and write
        /// the pick to AiEngine and ResponseStyle. The two date pickers share one panel whose
        /// visibility follows IncludeTimeLogs, so they appear and disappear together with the costs
        /// box.
        /// </summary>
        private static Border BuildConfigurationPane() {
            // The box is created before the tree is built so that its visibility binding can be
            // added to it.
            var costsCheckBox = ContextCheckBox("Include costs", "IncludeCosts");
            // Costs can only be chosen while time logs are on. The box is hidden when
            // IncludeTimeLogs is false, but its bound value is not cleared, so an earlier true
            // stays set while hidden.
            costsCheckBox[!Visual.IsVisibleProperty] = new Binding("IncludeTimeLogs");

            // Column 0, with a 12-pixel right margin as the gap to the conversation column. The
            // ScrollViewer lets the stacked inputs scroll when the pane is shorter than its
            // content. The instructions box accepts returns and has a fixed height of 80. Each
            // CalendarDatePicker has a nullable DateTime SelectedDate, so LogStart or LogEnd is
            // null while no date is picked.
            return new Border
            {
                [Grid.ColumnProperty] = 0,
                Classes = { "card" },
                Padding = new Thickness(14),
                Margin = new Thickness(0, 0, 12, 0),
                Child = new ScrollViewer
                {
                    Content = new StackPanel
                    {
                        Spacing = 12,
                        Children =
                        {
                            SectionHeader("CONFIGURATION"),
                            new StackPanel
                            {
                                Spacing = 4,
                                Children =
                                {
                                    FieldLabel("AI Engine"),
                                    new ComboBox
                                    {
                                        [!ItemsControl.ItemsSourceProperty] = new Binding("AiEngines"),
                                        [!SelectingItemsControl.SelectedItemProperty] = new Binding("AiEngine") { Mode = BindingMode.TwoWay },
                                        HorizontalAlignment = HorizontalAlignment.Stretch
                                    }
                                }
                            },
                            new StackPanel
                            {
                                Spacing = 4,
                                Children =
                                {
                                    FieldLabel("Response Style"),
                                    new ComboBox
                                    {
                                        [!ItemsControl.ItemsSourceProperty] = new Binding("ResponseStyles"),
                                        [!SelectingItemsControl.SelectedItemProperty] = new Binding("ResponseStyle") { Mode = BindingMode.TwoWay },
                                        HorizontalAlignment = HorizontalAlignment.Stretch
                                    }
                                }
                            },
                            new StackPanel
                            {
                                Spacing = 4,
                                Children =
                                {
                                    FieldLabel("Special Instructions"),
                                    new TextBox
                                    {
                                        [!TextBox.TextProperty] = new Binding("Instructions") { Mode = BindingMode.TwoWay },
                                        AcceptsReturn = true,
                                        Height = 80,
                                        Watermark = "Optional steering for the model…"
                                    }
                                }
                            },
                            new Separator(),
                            SectionHeader("CONTEXT SOURCES"),
                            ContextCheckBox("Use knowledge (media)", "UseKnowledge"),
                            ContextCheckBox("Use notes", "UseNotes"),
                            ContextCheckBox("Use open tasks", "UseTasks"),
                            ContextCheckBox("Include time logs", "IncludeTimeLogs"),
                            costsCheckBox,
                            new StackPanel
                            {
                                Spacing = 4,
                                [!Visual.IsVisibleProperty] = new Binding("IncludeTimeLogs"),
                                Children =
                                {
                                    FieldLabel("Log start"),
                                    new CalendarDatePicker
                                    {
                                        [!CalendarDatePicker.SelectedDateProperty] = new Binding("LogStart") { Mode = BindingMode.TwoWay },
                                        HorizontalAlignment = HorizontalAlignment.Stretch,
                                        Watermark = "Pick a date"
                                    },
                                    FieldLabel("Log end"),
                                    new CalendarDatePicker
                                    {
                                        [!CalendarDatePicker.SelectedDateProperty] = new Binding("LogEnd") { Mode = BindingMode.TwoWay },
                                        HorizontalAlignment = HorizontalAlignment.Stretch,
                                        Watermark = "Pick a date"
                                    }
                                }
                            }
                        }
                    }
                }
            };
        }

        /// <summary>
        /// Middle column in four rows: a status card (Auto), the message list (star), the chat
        /// error strip (Auto) and the input bar (Auto). Only the star row grows, so the list takes
        /// all extra height, and the error strip takes no space while ChatError is null or empty.
        /// Each message comes from a FuncDataTemplate&lt;AiChatMessage&gt; whose builder ignores
        /// both its item and name-scope arguments and calls XamlClosure_7.Build_1 with the service
        /// provider. The item reaches the built control as its DataContext through the
        /// ItemsControl.
        /// </summary>
        private static Grid BuildConversationPane(IServiceProvider serviceProvider) {
            // In the input bar, the grid "*,Auto,Auto" gives the text box the remaining width,
            // then an 80-pixel indeterminate progress bar that shows only while IsThinking is
            // true, then the Send button bound to SendCommand. Because an invisible control takes
            // no space, the Auto column of the progress bar collapses between replies.
            return new Grid
            {
                [Grid.ColumnProperty] = 1,
                RowDefinitions = new RowDefinitions("Auto,*,Auto,Auto"),
                Children =
                {
                    new Border
                    {
                        // Status card built as a 2×2 grid. Column 0 (star) holds the title, module
                        // and token lines, column 1 (Auto) holds the provider chip, and row 1
                        // carries a thin progress bar across both columns. CurrentModule goes
                        // through StringFormat, so a value of Tasks shows as "module: Tasks". The
                        // chip's text binds AiEngine, the same property the configuration ComboBox
                        // writes, so the chip shows whatever engine that ComboBox selected.
                        [Grid.RowProperty] = 0,
                        Classes = { "card" },
                        Padding = new Thickness(14, 10, 14, 10),
                        Margin = new Thickness(0, 0, 0, 8),
                        Child = new Grid
                        {
                            ColumnDefinitions = new ColumnDefinitions("*,Auto"),
                            RowDefinitions = new RowDefinitions("Auto,Auto"),
                            Children =
                            {
                                new StackPanel
                                {
                                    // The three text lines stack with 2 pixels between them.
                                    // AiTokenSummary is shown as it is, with no format applied.
                                    [Grid.RowProperty] = 0,
                                    [Grid.ColumnProperty] = 0,
                                    Spacing = 2,
                                    Children =
                                    {
                                        new TextBlock
                                        {
                                            // FallbackValue is shown when the binding path cannot
                                            // resolve, for example when ActiveThread
                                            // is null with no thread chosen.
                                            FontSize = 14,
                                            FontWeight = FontWeight.SemiBold,
                                            [!TextBlock.TextProperty] = new Binding("ActiveThread.Title") { FallbackValue = "(no thread selected)" }
                                        },
                                        new TextBlock
                                        {
                                            FontSize = 11,
                                            [!TextBlock.ForegroundProperty] = new DynamicResourceExtension(GreyBrushKey),
                                            [!TextBlock.TextProperty] = new Binding("CurrentModule") { StringFormat = "module: {0}" }
                                        },
                                        new TextBlock
                                        {
                                            FontSize = 11,
                                            [!TextBlock.ForegroundProperty] = new DynamicResourceExtension(GreyBrushKey),
                                            [!TextBlock.TextProperty] = new Binding("AiTokenSummary")
                                        }
                                    }
                                },
                                new StackPanel
                                {
                                    [Grid.RowProperty] = 0,
                                    [Grid.ColumnProperty] = 1,
                                    Orientation = Orientation.Horizontal,
                                    Spacing = 6,
                                    VerticalAlignment = VerticalAlignment.Center,
                                    [!Visual.IsVisibleProperty] = new Binding("ActiveThread") { Converter = ObjectConverters.IsNotNull },
                                    Children =
                                    {
                                        new Icon
                                        {
                                            // The provider chip and the progress bar both follow
                                            // ActiveThread, so neither shows before a
                                            // thread is picked.
                                            Value = "mdi-chip",
                                            FontSize = 14,
                                            Foreground = new ImmutableSolidColorBrush(4278202974u)
                                        },
                                        new TextBlock
                                        {
                                            FontSize = 11,
                                            FontWeight = FontWeight.SemiBold,
                                            Foreground = new ImmutableSolidColorBrush(4278202974u),
                                            [!TextBlock.TextProperty] = new Binding("AiEngine"),
                                            VerticalAlignment = VerticalAlignment.Center
                                        }
                                    }
                                },
                                new ProgressBar
                                {
                                    [Grid.RowProperty] = 1,
                                    [Grid.ColumnSpanProperty] = 2,
                                    Margin = new Thickness(0, 8, 0, 0),
                                    Height = 4,
                                    Minimum = 0,
                                    Maximum = 100,
                                    [!Visual.IsVisibleProperty] = new Binding("ActiveThread") { Converter = ObjectConverters.IsNotNull }
                                }
                            }
                        }
                    },
                    new Border
                    {
                        [Grid.RowProperty] = 1,
                        Classes = { "card" },
                        Padding = new Thickness(14),
                        Child = new Grid
                        {
                            Children =
                            {
                                new ScrollViewer
                                {
                                    // The message list and the empty-state panel share the same
                                    // grid cell. The panel overlays the list only when
                                    // Messages holds no messages.
                                    Content = new ItemsControl
                                    {
                                        [!ItemsControl.ItemsSourceProperty] = new Binding("Messages"),
                                        ItemTemplate = new FuncDataTemplate<AiChatMessage>((_, _) => XamlClosure_7.Build_1(serviceProvider) as Control)
                                    }
                                },
                                new StackPanel
                                {
                                    HorizontalAlignment = HorizontalAlignment.Center,
                                    VerticalAlignment = VerticalAlignment.Center,
                                    [!Visual.IsVisibleProperty] = new Binding("!Messages.Count"),
                                    Spacing = 8,
                                    Children =
                                    {
                                        new TextBlock
                                        {
                                            // This hint shows only while
                                            // "!Messages.Count" holds, that is while the
                                            // collection is empty.
                                            Text = "Ask me anything.",
                                            FontSize = 16,
                                            Foreground = new ImmutableSolidColorBrush(4285298045u),
                                            HorizontalAlignment = HorizontalAlignment.Center
                                        },
                                        new TextBlock
                                        {
                                            Text = "Pick a thread or start a new one.",
                                            FontSize = 12,
                                            Foreground = new ImmutableSolidColorBrush(4288324008u),
                                            HorizontalAlignment = HorizontalAlignment.Center
                                        }
                                    }
                                }
                            }
                        }
                    },
                    new Border
                    {
                        [Grid.RowProperty] = 2,
                        Margin = new Thickness(0, 8, 0, 0),
                        [!Visual.IsVisibleProperty] = new Binding("ChatError") { Converter = StringConverters.IsNotNullOrEmpty },
                        Background = new ImmutableSolidColorBrush(4294964173u),
                        BorderBrush = new ImmutableSolidColorBrush(4294962874u),
                        BorderThickness = new Thickness(1),
                        CornerRadius = new CornerRadius(6),
                        Padding = new Thickness(10, 8, 10, 8),
                        Child = new TextBlock
                        {
                            [!TextBlock.TextProperty] = new Binding("ChatError"),
                            Foreground = new ImmutableSolidColorBrush(4286931972u),
                            FontSize = 12
                        }
                    },
                    new Border
                    {
                        [Grid.RowProperty] = 3,
                        Classes = { "card" },
                        Padding = new Thickness(10),
                        Margin = new Thickness(0, 8, 0, 0),
                        Child = new Grid
                        {
                            ColumnDefinitions = new ColumnDefinitions("*,Auto,Auto"),
                            Children =
                            {
                                new TextBox
                                {
                                    // PropertyChanged pushes each keystroke to AiQuery,
                                    // so the Send command sees the latest text without the box
                                    // losing focus. AcceptsReturn is false, so the input stays on
                                    // one line. Input and Send are both disabled while a reply is
                                    // generating, which blocks overlapping sends.
                                    [Grid.ColumnProperty] = 0,
                                    [!TextBox.TextProperty] = new Binding("AiQuery")
                                    {
                                        Mode = BindingMode.TwoWay,
                                        UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
                                    },
                                    Watermark = "Ask me anything...",
                                    AcceptsReturn = false,
                                    [!InputElement.IsEnabledProperty] = new Binding("!IsThinking")
                                },
                                new ProgressBar
                                {
                                    [Grid.ColumnProperty] = 1,
                                    Width = 80,
                                    Height = 3,
                                    IsIndeterminate = true,
                                    Margin = new Thickness(10, 0, 10, 0),
                                    [!Visual.IsVisibleProperty] = new Binding("IsThinking"),
                                    VerticalAlignment = VerticalAlignment.Center
                                },
                                new Button
                                {
                                    [Grid.ColumnProperty] = 2,
                                    Content = "Send",
                                    Classes = { "primary" },
                                    Padding = new Thickness(20, 8, 20, 8),
                                    [!Button.CommandProperty] = new Binding("SendCommand"),
                                    [!InputElement.IsEnabledProperty] = new Binding("!IsThinking")
                                }
                            }
                        }
                    }
                }
            };
        }

        /// <summary>
        /// Right column that lists threads under a header row holding a caption and two icon
        /// buttons. The new-thread button binds NewThreadCommand and the refresh button binds
        /// LoadThreadsCommand. Unlike Send, neither button has an IsEnabled binding, so only their
        /// commands can disable them. Each Threads entry is drawn by a
        /// FuncDataTemplate&lt;AiThreadItem&gt; that ignores its arguments and calls
        /// XamlClosure_7.Build_2 with the service provider.
        /// </summary>
        private static Border BuildThreadsPane(IServiceProvider serviceProvider) {
            // The 12-pixel left margin matches the configuration pane's right margin, giving equal
            // gaps on both sides of the conversation column.
            return new Border
            {
                [Grid.ColumnProperty] = 2,
                Classes = { "card" },
                Padding = new Thickness(10),
                Margin = new Thickness(12, 0, 0, 0),
                Child = new Grid
                {
                    RowDefinitions = new RowDefinitions("Auto,*"),
                    Children =
                    {
                        new Grid
                        {
                            // Header row "*,Auto,Auto": the caption takes the spare width and
                            // pushes both buttons to the right edge. The new-thread button's
                            // 6-pixel right margin separates it from the refresh button.
                            [Grid.RowProperty] = 0,
                            ColumnDefinitions = new ColumnDefinitions("*,Auto,Auto"),
                            Margin = new Thickness(0, 0, 0, 8),
                            Children =
                            {
                                new TextBlock
                                {
                                    // Repeats SectionHeader's size, weight and resource brush
                                    // inline, and also centres the text vertically, which
                                    // SectionHeader does not do.
                                    [Grid.ColumnProperty] = 0,
                                    Text = "THREADS",
                                    FontSize = 10,
                                    FontWeight = FontWeight.SemiBold,
                                    [!TextBlock.ForegroundProperty] = new DynamicResourceExtension(GreyBrushKey),
                                    VerticalAlignment = VerticalAlignment.Center
                                },
                                new Button
                                {
                                    [Grid.ColumnProperty] = 1,
                                    Padding = new Thickness(6, 4, 6, 4),
                                    FontSize = 11,
                                    Margin = new Thickness(0, 0, 6, 0),
                                    [ToolTip.TipProperty] = "New thread",
                                    Classes = { "primary" },
                                    [!Button.CommandProperty] = new Binding("NewThreadCommand"),
                                    Content = new Icon { Value = "mdi-plus", FontSize = 14 }
                                },
                                new Button
                                {
                                    [Grid.ColumnProperty] = 2,
                                    Padding = new Thickness(6, 4, 6, 4),
                                    FontSize = 11,
                                    [ToolTip.TipProperty] = "Refresh threads",
                                    [!Button.CommandProperty] = new Binding("LoadThreadsCommand"),
                                    Content = new Icon { Value = "mdi-refresh", FontSize = 14 }
                                }
                            }
                        },
                        new ScrollViewer
                        {
                            [Grid.RowProperty] = 1,
                            Content = new ItemsControl
                            {
                                [!ItemsControl.ItemsSourceProperty] = new Binding("Threads"),
                                ItemTemplate = new FuncDataTemplate<AiThreadItem>((_, _) => XamlClosure_7.Build_2(serviceProvider) as Control)
                            }
                        }
                    }
                }
            };
        }

        /// <summary>
        /// Jobs tab: a top card to pick a date and schedule a job, an error strip bound to
        /// JobsError, and the ScheduledJobs list, each PortalAiThreadJob drawn through
        /// XamlClosure_7.Build_3. The tab is created with IsVisible false and has no binding on
        /// that property, so it does not appear in the tab strip even though its contents are still
        /// built.
        /// </summary>
        private static TabItem BuildScheduledJobsTab(IServiceProvider serviceProvider) {
            // Rows "Auto,Auto,*": the list card takes all height left over after the top card and
            // the error strip, and the strip's row collapses while JobsError is null or empty. The
            // DatePicker here has a nullable DateTimeOffset SelectedDate, unlike the
            // CalendarDatePicker controls in the chat settings, which use a nullable DateTime.
            return new TabItem
            {
                Header = "Scheduled Jobs",
                IsVisible = false,
                Content = new Grid
                {
                    RowDefinitions = new RowDefinitions("Auto,Auto,*"),
                    Margin = new Thickness(0, 12, 0, 0),
                    Children =
                    {
                        new Border
                        {
                            // The top card holds a description, a date picker for
                            // NewJobSchedule, and the Schedule button, in three columns.
                            [Grid.RowProperty] = 0,
                            Classes = { "card" },
                            Padding = new Thickness(14),
                            Margin = new Thickness(0, 0, 0, 12),
                            Child = new Grid
                            {
                                ColumnDefinitions = new ColumnDefinitions("*,Auto,Auto"),
                                Children =
                                {
                                    new StackPanel
                                    {
                                        // Column 0 is star, so the description fills the width and
                                        // the picker and button sit at the right. The Schedule
                                        // button has no IsEnabled binding, so whether it can run
                                        // with no date picked is decided by ScheduleJobCommand
                                        // alone.
                                        [Grid.ColumnProperty] = 0,
                                        Spacing = 4,
                                        Children =
                                        {
                                            new TextBlock
                                            {
                                                // The error strip below uses the same brush values
                                                // as the page-level banner; only its padding and
                                                // font size are smaller.
                                                Text = "Schedule the current query",
                                                FontWeight = FontWeight.SemiBold
                                            },
                                            new TextBlock
                                            {
                                                FontSize = 11,
                                                [!TextBlock.ForegroundProperty] = new DynamicResourceExtension(GreyBrushKey),
                                                Text = "The chat-tab inputs become the scheduled job payload."
                                            }
                                        }
                                    },
                                    new DatePicker
                                    {
                                        [Grid.ColumnProperty] = 1,
                                        [!DatePicker.SelectedDateProperty] = new Binding("NewJobSchedule") { Mode = BindingMode.TwoWay },
                                        VerticalAlignment = VerticalAlignment.Center,
                                        Margin = new Thickness(0, 0, 8, 0)
                                    },
                                    new Button
                                    {
                                        [Grid.ColumnProperty] = 2,
                                        Content = "Schedule",
                                        Classes = { "primary" },
                                        [!Button.CommandProperty] = new Binding("ScheduleJobCommand")
                                    }
                                }
                            }
                        },
                        new Border
                        {
                            [Grid.RowProperty] = 1,
                            [!Visual.IsVisibleProperty] = new Binding("JobsError") { Converter = StringConverters.IsNotNullOrEmpty },
                            Background = new ImmutableSolidColorBrush(4294765546u),
                            BorderBrush = new ImmutableSolidColorBrush(4294030512u),
                            BorderThickness = new Thickness(1),
                            CornerRadius = new CornerRadius(6),
                            Padding = new Thickness(12, 8, 12, 8),
                            Margin = new Thickness(0, 0, 0, 12),
                            Child = new TextBlock
                            {
                                [!TextBlock.TextProperty] = new Binding("JobsError"),
                                Foreground = new ImmutableSolidColorBrush(4290195751u),
                                FontSize = 12
                            }
                        },
                        new Border
                        {
                            [Grid.RowProperty] = 2,
                            Classes = { "card" },
                            Padding = new Thickness(0),
                            Child = new ScrollViewer
                            {
                                Content = new ItemsControl
                                {
                                    [!ItemsControl.ItemsSourceProperty] = new Binding("ScheduledJobs"),
                                    ItemTemplate = new FuncDataTemplate<PortalAiThreadJob>((_, _) => XamlClosure_7.Build_3(serviceProvider) as Control)
                                }
                            }
                        }
                    }
                }
            };
        }

        /// <summary>
        /// Media tab with the same layout as the jobs tab: a header card with Upload and Refresh
        /// buttons, a MediaError strip in the same colours as the page and jobs banners, and the
        /// MediaCatalog list, each PortalMediaCatalogItem drawn through XamlClosure_7.Build_4.
        /// Upload runs UploadMediaCommand and Refresh runs LoadMediaCatalogCommand.
        /// </summary>
        private static TabItem BuildMediaTab(IServiceProvider serviceProvider) {
            // Unlike the jobs tab, this tab sets no IsVisible value, so it shows in the strip next
            // to Chat.
            return new TabItem
            {
                Header = "Media",
                Content = new Grid
                {
                    RowDefinitions = new RowDefinitions("Auto,Auto,*"),
                    Margin = new Thickness(0, 12, 0, 0),
                    Children =
                    {
                        new Border
                        {
                            // The upload button is disabled while IsUploadingMedia is true, which
                            // blocks overlapping uploads. Refresh stays enabled.
                            [Grid.RowProperty] = 0,
                            Classes = { "card" },
                            Padding = new Thickness(14),
                            Margin = new Thickness(0, 0, 0, 12),
                            Child = new Grid
                            {
                                ColumnDefinitions = new ColumnDefinitions("*,Auto,Auto"),
                                Children =
                                {
                                    new StackPanel
                                    {
                                        // Column 0 is star and pushes both buttons to the right.
                                        // The Upload button's 6-pixel right margin spaces it from
                                        // Refresh.
                                        [Grid.ColumnProperty] = 0,
                                        Spacing = 2,
                                        Children =
                                        {
                                            new TextBlock
                                            {
                                                // The caption only describes what is included.
                                                // Nothing in this view filters the list, which shows
                                                // every item the MediaCatalog collection holds.
                                                Text = "Knowledge Library",
                                                FontWeight = FontWeight.SemiBold
                                            },
                                            new TextBlock
                                            {
                                                FontSize = 11,
                                                [!TextBlock.ForegroundProperty] = new DynamicResourceExtension(GreyBrushKey),
                                                Text = "Items flagged 'AI-enabled' are included in knowledge context."
                                            }
                                        }
                                    },
                                    new Button
                                    {
                                        [Grid.ColumnProperty] = 1,
                                        Padding = new Thickness(10, 6, 10, 6),
                                        Margin = new Thickness(0, 0, 6, 0),
                                        Classes = { "primary" },
                                        [ToolTip.TipProperty] = "Upload media to knowledge library",
                                        [!Button.CommandProperty] = new Binding("UploadMediaCommand"),
                                        [!InputElement.IsEnabledProperty] = new Binding("!IsUploadingMedia"),
                                        Content = new StackPanel
                                        {
                                            Orientation = Orientation.Horizontal,
                                            Spacing = 6,
                                            Children =
                                            {
                                                new Icon { Value = "mdi-cloud-upload", FontSize = 14 },
                                                new TextBlock
                                                {
                                                    Text = "Upload",
                                                    VerticalAlignment = VerticalAlignment.Center
                                                }
                                            }
                                        }
                                    },
                                    new Button
                                    {
                                        [Grid.ColumnProperty] = 2,
                                        Padding = new Thickness(10, 6, 10, 6),
                                        [ToolTip.TipProperty] = "Refresh media list",
                                        [!Button.CommandProperty] = new Binding("LoadMediaCatalogCommand"),
                                        Content = new Icon { Value = "mdi-refresh", FontSize = 14 }
                                    }
                                }
                            }
                        },
                        new Border
                        {
                            [Grid.RowProperty] = 1,
                            [!Visual.IsVisibleProperty] = new Binding("MediaError") { Converter = StringConverters.IsNotNullOrEmpty },
                            Background = new ImmutableSolidColorBrush(4294765546u),
                            BorderBrush = new ImmutableSolidColorBrush(4294030512u),
                            BorderThickness = new Thickness(1),
                            CornerRadius = new CornerRadius(6),
                            Padding = new Thickness(12, 8, 12, 8),
                            Margin = new Thickness(0, 0, 0, 12),
                            Child = new TextBlock
                            {
                                [!TextBlock.TextProperty] = new Binding("MediaError"),
                                Foreground = new ImmutableSolidColorBrush(4290195751u),
                                FontSize = 12
                            }
                        },
                        new Border
                        {
                            [Grid.RowProperty] = 2,
                            Classes = { "card" },
                            Padding = new Thickness(0),
                            Child = new ScrollViewer
                            {
                                Content = new ItemsControl
                                {
                                    [!ItemsControl.ItemsSourceProperty] = new Binding("MediaCatalog"),
                                    ItemTemplate = new FuncDataTemplate<PortalMediaCatalogItem>((_, _) => XamlClosure_7.Build_4(serviceProvider) as Control)
                                }
                            }
                        }
                    }
                }
            };
        }
    }
}
