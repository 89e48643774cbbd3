// Stand-in for Projektanker.Icons.Avalonia: draws Material Design icons from the Material.Icons package.
using Avalonia;
using Avalonia.Controls.Primitives;
using Avalonia.Media;
using Avalonia.Metadata;

[assembly: XmlnsDefinition("https://github.com/projektanker/icons.avalonia", "Projektanker.Icons.Avalonia")]

namespace Projektanker.Icons.Avalonia;

/// <summary>
/// Shows one icon, named by <see cref="Value"/> (e.g. <c>mdi-refresh</c>), as a filled glyph of
/// <see cref="TemplatedControl.FontSize"/> by <see cref="TemplatedControl.FontSize"/> in
/// <see cref="TemplatedControl.Foreground"/>. Both are inherited like a TextBlock's, and the view
/// code sets them through <see cref="TemplatedControl"/> (hence the base class). A name that no
/// registered provider knows draws nothing.
/// </summary>
public class Icon : TemplatedControl
{
    public static readonly StyledProperty<string?> ValueProperty =
        AvaloniaProperty.Register<Icon, string?>(nameof(Value));

    static Icon()
    {
        AffectsRender<Icon>(ValueProperty, ForegroundProperty, FontSizeProperty);
        AffectsMeasure<Icon>(FontSizeProperty);
    }

    public string? Value
    {
        get => GetValue(ValueProperty);
        set => SetValue(ValueProperty, value);
    }

    protected override Size MeasureOverride(Size availableSize)
    {
        var size = Math.Max(0, FontSize);
        return new Size(size, size);
    }

    protected override Size ArrangeOverride(Size finalSize) => finalSize;

    public override void Render(DrawingContext context)
    {
        var size = FontSize;
        if (size <= 0 || Foreground is not { } brush || IconProvider.Current.GetGeometry(Value) is not { } geometry)
            return;

        // The path data is drawn on a 24 by 24 grid; scale it to the font size and centre it.
        var scale = size / IconProvider.GlyphSize;
        var offset = new Vector((Bounds.Width - size) / 2, (Bounds.Height - size) / 2);
        using (context.PushTransform(Matrix.CreateScale(scale, scale) * Matrix.CreateTranslation(offset)))
            context.DrawGeometry(brush, null, geometry);
    }
}
