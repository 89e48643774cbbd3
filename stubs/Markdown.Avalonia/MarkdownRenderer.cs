// Stand-in for Markdown.Avalonia's rendering engine: turns Markdig's syntax tree into Avalonia controls.
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.Styling;
using ColorTextBlock.Avalonia;
using Markdig;
using Markdig.Extensions.Mathematics;
using Markdig.Extensions.Tables;
using Markdig.Extensions.TaskLists;
using Markdig.Syntax;
using Markdig.Syntax.Inlines;
using MdInline = Markdig.Syntax.Inlines.Inline;

namespace Markdown.Avalonia;

/// <summary>
/// Block mapping: paragraph → CTextBlock; heading → CTextBlock with class "HeadingN"; list →
/// StackPanel of (marker TextBlock, item content) rows; code block → Border with class
/// "CodeBlock" around a monospace CTextBlock; quote → Border with class "Blockquote"; table →
/// Grid; thematic break → thin Border. Inlines become Runs (bold, italic, code, links as
/// underlined text). No foreground is set anywhere, so the host's styles decide text colour.
/// </summary>
internal static class MarkdownRenderer
{
    private static readonly MarkdownPipeline Pipeline = new MarkdownPipelineBuilder().UseAdvancedExtensions().Build();
    private static readonly FontFamily Mono = new("Cascadia Mono, Consolas, Menlo, DejaVu Sans Mono, monospace");
    private static readonly double[] HeadingSizes = { 24, 20, 17, 15, 14, 13 };
    private static readonly IBrush Faint = new ImmutableSolidColorBrush(Color.FromArgb(0x20, 0x80, 0x80, 0x80));
    private static readonly IBrush Rule = new ImmutableSolidColorBrush(Color.FromArgb(0x60, 0x80, 0x80, 0x80));

    // Defaults for code blocks go in a theme: theme setters rank below style setters, so the
    // host's "Border.CodeBlock" styles still win (local values would not let them).
    private static readonly ControlTheme CodeBlockTheme = new(typeof(Border))
    {
        Setters =
        {
            new Setter(Border.BackgroundProperty, Faint),
            new Setter(Border.BorderBrushProperty, Rule),
            new Setter(Border.CornerRadiusProperty, new CornerRadius(4)),
        },
    };

    /// <summary>Inline formatting carried down while flattening nested inlines into Runs.</summary>
    private readonly record struct Format(bool Bold, bool Italic, bool Code, TextDecorationCollection? Decorations, BaselineAlignment Baseline);

    public static Control Render(string? markdown)
    {
        var document = Markdig.Markdown.Parse(markdown ?? string.Empty, Pipeline);
        return Blocks(document, new Thickness(0));
    }

    private static StackPanel Blocks(ContainerBlock container, Thickness margin)
    {
        var panel = new StackPanel { Spacing = 8, Margin = margin };
        foreach (var block in container)
        {
            if (Block(block) is { } control)
                panel.Children.Add(control);
        }
        return panel;
    }

    private static Control? Block(Block block) => block switch
    {
        HeadingBlock heading => Heading(heading),
        ParagraphBlock paragraph => Text(paragraph.Inline),
        ListBlock list => List(list),
        CodeBlock code => Code(code.Lines.ToString()),
        QuoteBlock quote => new Border
        {
            Classes = { "Blockquote" },
            BorderBrush = Rule,
            BorderThickness = new Thickness(3, 0, 0, 0),
            Padding = new Thickness(10, 0, 0, 0),
            Child = Blocks(quote, new Thickness(0)),
        },
        ThematicBreakBlock => new Border { Height = 1, Background = Rule, Margin = new Thickness(0, 4) },
        Table table => TableGrid(table),
        LinkReferenceDefinitionGroup => null,
        ContainerBlock container => Blocks(container, new Thickness(0)),
        LeafBlock { Inline: { } inline } => Text(inline),
        LeafBlock leaf => new CTextBlock { Text = leaf.Lines.ToString(), TextWrapping = TextWrapping.Wrap },
        _ => null,
    };

    private static CTextBlock Heading(HeadingBlock heading)
    {
        var level = System.Math.Clamp(heading.Level, 1, 6);
        var text = Text(heading.Inline);
        text.Classes.Add("Heading" + level);
        text.FontSize = HeadingSizes[level - 1];
        text.FontWeight = level <= 2 ? FontWeight.Bold : FontWeight.SemiBold;
        return text;
    }

    private static Control List(ListBlock list)
    {
        var panel = new StackPanel { Spacing = 4, Margin = new Thickness(8, 0, 0, 0) };
        var number = list.IsOrdered && int.TryParse(list.OrderedStart, out var start) ? start : 1;
        foreach (var item in list.OfType<ListItemBlock>())
        {
            var marker = new TextBlock
            {
                Text = list.IsOrdered ? number++ + "." : "•",
                MinWidth = 14,
                Margin = new Thickness(0, 0, 6, 0),
            };
            var content = Blocks(item, new Thickness(0));
            content.Spacing = 4;
            Grid.SetColumn(content, 1);
            panel.Children.Add(new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,*"), Children = { marker, content } });
        }
        return panel;
    }

    private static Border Code(string text) => new()
    {
        Theme = CodeBlockTheme,
        Classes = { "CodeBlock" },
        BorderThickness = new Thickness(1),
        Padding = new Thickness(10, 8),
        Child = new CTextBlock { Text = text.TrimEnd('\r', '\n'), FontFamily = Mono, TextWrapping = TextWrapping.Wrap },
    };

    private static Grid TableGrid(Table table)
    {
        var grid = new Grid();
        var rows = table.OfType<TableRow>().ToList();
        var columns = rows.Count == 0 ? 0 : rows.Max(r => r.Count);
        for (var c = 0; c < columns; c++)
            grid.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Star));
        for (var r = 0; r < rows.Count; r++)
        {
            grid.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
            var c = 0;
            foreach (var cell in rows[r].OfType<TableCell>())
            {
                var border = new Border
                {
                    BorderBrush = Rule,
                    BorderThickness = new Thickness(0.5),
                    Padding = new Thickness(6, 3),
                    Child = Blocks(cell, new Thickness(0)),
                };
                if (rows[r].IsHeader)
                    border.SetValue(TextElement.FontWeightProperty, FontWeight.Bold);
                Grid.SetRow(border, r);
                Grid.SetColumn(border, c++);
                grid.Children.Add(border);
            }
        }
        return grid;
    }

    private static CTextBlock Text(ContainerInline? inlines)
    {
        var text = new CTextBlock { TextWrapping = TextWrapping.Wrap, Inlines = new InlineCollection() };
        if (inlines is not null)
            AddInlines(text.Inlines, inlines, default);
        return text;
    }

    private static void AddInlines(InlineCollection target, ContainerInline container, Format format)
    {
        foreach (var inline in container)
            AddInline(target, inline, format);
    }

    private static void AddInline(InlineCollection target, MdInline inline, Format format)
    {
        switch (inline)
        {
            case LiteralInline literal:
                target.Add(MakeRun(literal.Content.ToString(), format));
                break;
            case CodeInline code:
                target.Add(MakeRun(code.Content, format with { Code = true }));
                break;
            case MathInline math:
                target.Add(MakeRun(math.Content.ToString(), format with { Code = true }));
                break;
            case LineBreakInline lineBreak:
                target.Add(lineBreak.IsHard ? new LineBreak() : MakeRun(" ", format));
                break;
            case HtmlEntityInline entity:
                target.Add(MakeRun(entity.Transcoded.ToString(), format));
                break;
            case HtmlInline html:
                target.Add(MakeRun(html.Tag, format));
                break;
            case TaskList task:
                target.Add(MakeRun(task.Checked ? "\u2611 " : "\u2610 ", format));
                break;
            case AutolinkInline autolink:
                target.Add(MakeRun(autolink.Url, format with { Decorations = TextDecorations.Underline }));
                break;
            case LinkInline link:
                // Links become underlined runs that cannot be followed, and an image shows only
                // its alt-text inlines. Markdown.Avalonia instead renders links as clickable
                // hyperlinks and loads and displays images.
                var linkFormat = link.IsImage ? format : format with { Decorations = TextDecorations.Underline };
                if (link.FirstChild is null)
                    target.Add(MakeRun(link.Url ?? string.Empty, linkFormat));
                else
                    AddInlines(target, link, linkFormat);
                break;
            case EmphasisInline emphasis:
                AddInlines(target, emphasis, Emphasize(emphasis, format));
                break;
            case ContainerInline container:
                AddInlines(target, container, format);
                break;
        }
    }

    private static Format Emphasize(EmphasisInline emphasis, Format format) => (emphasis.DelimiterChar, emphasis.DelimiterCount) switch
    {
        ('*' or '_', >= 2) => format with { Bold = true },
        ('*' or '_', _) => format with { Italic = true },
        ('~', >= 2) => format with { Decorations = TextDecorations.Strikethrough },
        ('~', _) => format with { Baseline = BaselineAlignment.Subscript },
        ('^', _) => format with { Baseline = BaselineAlignment.Superscript },
        ('+', _) => format with { Decorations = TextDecorations.Underline },
        _ => format,
    };

    private static Run MakeRun(string text, Format format)
    {
        var run = new Run(text);
        if (format.Bold) run.FontWeight = FontWeight.Bold;
        if (format.Italic) run.FontStyle = FontStyle.Italic;
        if (format.Decorations is not null) run.TextDecorations = format.Decorations;
        if (format.Baseline != BaselineAlignment.Baseline) run.BaselineAlignment = format.Baseline;
        if (format.Code)
        {
            run.FontFamily = Mono;
            run.Background = Faint;
        }
        return run;
    }
}
