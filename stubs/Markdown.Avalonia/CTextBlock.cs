// Stand-in for ColorTextBlock.Avalonia's CTextBlock: here simply a TextBlock of its own type.
using Avalonia.Controls;

namespace ColorTextBlock.Avalonia;

/// <summary>
/// A text block the markdown viewer emits for paragraphs, headings (classes "Heading1".."Heading6")
/// and code. It is a distinct type so styles can target it apart from plain TextBlocks;
/// ForegroundProperty and the rest come from TextBlock.
/// </summary>
public class CTextBlock : TextBlock
{
}
