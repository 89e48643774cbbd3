using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Projektanker.Icons.Avalonia;

namespace CompiledAvaloniaXaml;

/// <summary>
/// Setters the hand-kept view code calls for a property whose value is only known when the view is
/// built (a resource or a binding): a binding is bound, any other value is cast and set.
/// </summary>
public static partial class XamlDynamicSetters
{
    // TeamPageView member row: the row's bottom border.
    public static void ide(Border target, object value)
    {
        if (value is IBinding binding) target.Bind(Border.BorderBrushProperty, binding);
        else target.BorderBrush = (IBrush?)value;
    }

    // TeamPageView member row: the row's own member as the buttons' parameter.
    public static void idi(Button target, CompiledBindingExtension value) =>
        target.Bind(Button.CommandParameterProperty, value);

    // TeamPageView member row: the activity button's icon colour.
    public static void idd(Icon target, object value)
    {
        if (value is IBinding binding) target.Bind(Icon.ForegroundProperty, binding);
        else target.Foreground = (IBrush?)value;
    }

    // TeamPageView member row: text colours.
    public static void idb(TextBlock target, object value)
    {
        if (value is IBinding binding) target.Bind(TextBlock.ForegroundProperty, binding);
        else target.Foreground = (IBrush?)value;
    }
}
