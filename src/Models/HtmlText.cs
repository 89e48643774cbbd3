/*
 * Turns HTML into plain text by replacing line-ending tags with newlines, stripping all remaining
 * tags, decoding entities, then collapsing runs of spaces and blank lines.
 */
using System.Net;
using System.Text.RegularExpressions;

namespace RenraTor.Desktop.Models;

/// <summary>
/// Plain text from the HTML that notes and comments are written in.
/// </summary>
public static partial class HtmlText
{
    public static string ToPlainText(string? html)
    {
        if (string.IsNullOrEmpty(html)) return string.Empty;
        var text = LineBreaks().Replace(html, "\n");
        text = Tags().Replace(text, string.Empty);
        // Decoding after tag removal keeps escaped text such as &lt;b&gt; as a literal "<b>"
        // instead of stripping it.
        text = WebUtility.HtmlDecode(text);
        text = Spaces().Replace(text, " ");
        return BlankLines().Replace(text, "\n").Trim();
    }

    [GeneratedRegex(@"<br\s*/?>|</(p|div|li|h[1-6])>", RegexOptions.IgnoreCase)]
    private static partial Regex LineBreaks();

    [GeneratedRegex("<[^>]*>")]
    private static partial Regex Tags();

    [GeneratedRegex(@"[ \t\u00a0]+")]
    private static partial Regex Spaces();

    [GeneratedRegex(@"\s*\n\s*")]
    private static partial Regex BlankLines();
}
