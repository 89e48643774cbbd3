/*
 * Builds the application's button look as code: PopulateButtons adds a fixed set of styles to the
 * given Styles collection, one group per button class name, and the private helpers build the
 * selectors, brushes, styles and resource lookups it needs. Each group has a base style on the
 * control itself, a style on the ContentPresenter inside its template, and then styles for
 * pseudo-class states on that presenter. Four brushes are looked up once through Resource before
 * any style is added, so a missing key throws and leaves the collection unchanged. All other
 * colours are opaque or transparent ARGB literals made by Solid.
 */
using System;
using System.Collections.Generic;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.Styling;
namespace CompiledAvaloniaXaml {
    public partial class XamlStyles {
        /// <summary>
        /// Adds the styles in a fixed order: for each class, the base style, then the plain
        /// presenter style, then the state styles. When a state style and an earlier style match
        /// the same presenter, the later one's setters take precedence. The service provider
        /// argument is not read here.
        /// </summary>
        public static void PopulateButtons(global::System.IServiceProvider param, global::Avalonia.Styling.Styles rootInstance)
        {
            // All four lookups run before the first Add, so if any key cannot be resolved the
            // KeyNotFoundException leaves rootInstance as it was. The brush objects found here are
            // stored directly in setters, so they are resolved once and do not follow a later
            // change of theme variant.
            object navy = Resource(rootInstance, "RenraTorNavyBrush");
            object navyDark = Resource(rootInstance, "RenraTorNavyDarkBrush");
            object orange = Resource(rootInstance, "RenraTorOrangeBrush");
            object teal = Resource(rootInstance, "RenraTorTealBrush");

            // Primary
            Selector primary = ClassOf(typeof(Button), "primary");
            // Thickness takes left, top, right, bottom, so this padding is 12 above and below and
            // 0 at the sides.
            rootInstance.Add(MakeStyle(primary,
                (TemplatedControl.BackgroundProperty, navy),
                (TemplatedControl.ForegroundProperty, Solid(0xFFFFFFFFu)),
                (TemplatedControl.BorderBrushProperty, navy),
                (TemplatedControl.BorderThicknessProperty, new Thickness(1d, 1d, 1d, 1d)),
                (TemplatedControl.CornerRadiusProperty, new CornerRadius(6d, 6d, 6d, 6d)),
                (TemplatedControl.PaddingProperty, new Thickness(0d, 12d, 0d, 12d)),
                (TemplatedControl.FontWeightProperty, FontWeight.SemiBold),
                (ContentControl.HorizontalContentAlignmentProperty, HorizontalAlignment.Center),
                (ContentControl.VerticalContentAlignmentProperty, VerticalAlignment.Center),
                (InputElement.CursorProperty, new Cursor(StandardCursorType.Hand))));
            // Repeats the button's colours and corner radius on the template presenter, because
            // the state styles below change the presenter and not the Button itself.
            rootInstance.Add(MakeStyle(Presenter(primary),
                (ContentPresenter.BackgroundProperty, navy),
                (ContentPresenter.BorderBrushProperty, navy),
                (ContentPresenter.ForegroundProperty, Solid(0xFFFFFFFFu)),
                (ContentPresenter.CornerRadiusProperty, new CornerRadius(6d, 6d, 6d, 6d))));
            // Hover changes only the presenter, so the Button's own Background stays navy while
            // the pointer is over it.
            rootInstance.Add(MakeStyle(Presenter(State(primary, ":pointerover")),
                (ContentPresenter.BackgroundProperty, navyDark),
                (ContentPresenter.BorderBrushProperty, navyDark),
                (ContentPresenter.ForegroundProperty, Solid(0xFFFFFFFFu))));
            // Pressed is added after pointerover, so when both match (pressed while hovered) this
            // darker literal colour wins.
            rootInstance.Add(MakeStyle(Presenter(State(primary, ":pressed")),
                (ContentPresenter.BackgroundProperty, Solid(0xFF001E3Du)),
                (ContentPresenter.BorderBrushProperty, Solid(0xFF001E3Du)),
                (ContentPresenter.ForegroundProperty, Solid(0xFFFFFFFFu))));
            rootInstance.Add(MakeStyle(Presenter(State(primary, ":disabled")),
                (ContentPresenter.BackgroundProperty, Solid(0xFF5C7E9Cu)),
                (ContentPresenter.BorderBrushProperty, Solid(0xFF5C7E9Cu)),
                (ContentPresenter.ForegroundProperty, Solid(0xFFE1E6ECu))));

            // Accent
            Selector accent = ClassOf(typeof(Button), "accent");
            // Same shape as primary but with no Padding setter.
            rootInstance.Add(MakeStyle(accent,
                (TemplatedControl.BackgroundProperty, orange),
                (TemplatedControl.ForegroundProperty, Solid(0xFFFFFFFFu)),
                (TemplatedControl.BorderBrushProperty, orange),
                (TemplatedControl.BorderThicknessProperty, new Thickness(1d, 1d, 1d, 1d)),
                (TemplatedControl.CornerRadiusProperty, new CornerRadius(6d, 6d, 6d, 6d)),
                (TemplatedControl.FontWeightProperty, FontWeight.SemiBold),
                (ContentControl.HorizontalContentAlignmentProperty, HorizontalAlignment.Center),
                (ContentControl.VerticalContentAlignmentProperty, VerticalAlignment.Center),
                (InputElement.CursorProperty, new Cursor(StandardCursorType.Hand))));
            rootInstance.Add(MakeStyle(Presenter(accent),
                (ContentPresenter.BackgroundProperty, orange),
                (ContentPresenter.BorderBrushProperty, orange),
                (ContentPresenter.ForegroundProperty, Solid(0xFFFFFFFFu)),
                (ContentPresenter.CornerRadiusProperty, new CornerRadius(6d, 6d, 6d, 6d))));
            rootInstance.Add(MakeStyle(Presenter(State(accent, ":pointerover")),
                (ContentPresenter.BackgroundProperty, Solid(0xFFD9661Fu)),
                (ContentPresenter.BorderBrushProperty, Solid(0xFFD9661Fu)),
                (ContentPresenter.ForegroundProperty, Solid(0xFFFFFFFFu))));
            rootInstance.Add(MakeStyle(Presenter(State(accent, ":pressed")),
                (ContentPresenter.BackgroundProperty, Solid(0xFFBF5818u)),
                (ContentPresenter.BorderBrushProperty, Solid(0xFFBF5818u)),
                (ContentPresenter.ForegroundProperty, Solid(0xFFFFFFFFu))));
            rootInstance.Add(MakeStyle(Presenter(State(accent, ":disabled")),
                (ContentPresenter.BackgroundProperty, Solid(0xFFF5B38Au)),
                (ContentPresenter.BorderBrushProperty, Solid(0xFFF5B38Au)),
                (ContentPresenter.ForegroundProperty, Solid(0xFFFFF4ECu))));

            // Ghost
            Selector ghost = ClassOf(typeof(Button), "ghost");
            // An alpha byte of 00 makes this background fully transparent. Unlike primary and
            // accent, ghost sets no FontWeight and no vertical content alignment.
            rootInstance.Add(MakeStyle(ghost,
                (TemplatedControl.BackgroundProperty, Solid(0x00FFFFFFu)),
                (TemplatedControl.BorderBrushProperty, Solid(0xFF1B4567u)),
                (TemplatedControl.BorderThicknessProperty, new Thickness(1d, 1d, 1d, 1d)),
                (TemplatedControl.CornerRadiusProperty, new CornerRadius(4d, 4d, 4d, 4d)),
                (TemplatedControl.ForegroundProperty, Solid(0xFFD0DBE5u)),
                (TemplatedControl.PaddingProperty, new Thickness(0d, 6d, 0d, 6d)),
                (ContentControl.HorizontalContentAlignmentProperty, HorizontalAlignment.Center),
                (InputElement.CursorProperty, new Cursor(StandardCursorType.Hand))));
            rootInstance.Add(MakeStyle(Presenter(ghost),
                (ContentPresenter.BackgroundProperty, Solid(0x00FFFFFFu)),
                (ContentPresenter.BorderBrushProperty, Solid(0xFF1B4567u)),
                (ContentPresenter.ForegroundProperty, Solid(0xFFD0DBE5u)),
                (ContentPresenter.CornerRadiusProperty, new CornerRadius(4d, 4d, 4d, 4d))));
            // On hover the border switches to the teal resource while the background becomes the
            // former border colour.
            rootInstance.Add(MakeStyle(Presenter(State(ghost, ":pointerover")),
                (ContentPresenter.BackgroundProperty, Solid(0xFF1B4567u)),
                (ContentPresenter.BorderBrushProperty, teal),
                (ContentPresenter.ForegroundProperty, Solid(0xFFFFFFFFu))));
            rootInstance.Add(MakeStyle(Presenter(State(ghost, ":pressed")),
                (ContentPresenter.BackgroundProperty, navyDark),
                (ContentPresenter.BorderBrushProperty, teal),
                (ContentPresenter.ForegroundProperty, Solid(0xFFFFFFFFu))));
            // Disabled keeps the resting background and border and only dims the foreground.
            rootInstance.Add(MakeStyle(Presenter(State(ghost, ":disabled")),
                (ContentPresenter.BackgroundProperty, Solid(0x00FFFFFFu)),
                (ContentPresenter.BorderBrushProperty, Solid(0xFF1B4567u)),
                (ContentPresenter.ForegroundProperty, Solid(0xFF5C7E9Cu))));

            // Icon button
            Selector iconButton = ClassOf(typeof(Button), "iconbtn");
            // Fixed 32 by 32 size with 6 padding on each side leaves 32 - 6 - 6 = 20 units each
            // way for the content; a zero border thickness means no border takes up room.
            rootInstance.Add(MakeStyle(iconButton,
                (TemplatedControl.BackgroundProperty, Solid(0x00FFFFFFu)),
                (TemplatedControl.BorderThicknessProperty, new Thickness(0d, 0d, 0d, 0d)),
                (TemplatedControl.PaddingProperty, new Thickness(6d, 6d, 6d, 6d)),
                (TemplatedControl.CornerRadiusProperty, new CornerRadius(4d, 4d, 4d, 4d)),
                (InputElement.CursorProperty, new Cursor(StandardCursorType.Hand)),
                (Layoutable.WidthProperty, 32d),
                (Layoutable.HeightProperty, 32d),
                (ContentControl.HorizontalContentAlignmentProperty, HorizontalAlignment.Center),
                (ContentControl.VerticalContentAlignmentProperty, VerticalAlignment.Center)));
            rootInstance.Add(MakeStyle(Presenter(iconButton),
                (ContentPresenter.BackgroundProperty, Solid(0x00FFFFFFu)),
                (ContentPresenter.CornerRadiusProperty, new CornerRadius(4d, 4d, 4d, 4d))));
            // Only the background changes on hover and press; this class has no :disabled style.
            rootInstance.Add(MakeStyle(Presenter(State(iconButton, ":pointerover")),
                (ContentPresenter.BackgroundProperty, Solid(0xFFE1E6ECu))));
            rootInstance.Add(MakeStyle(Presenter(State(iconButton, ":pressed")),
                (ContentPresenter.BackgroundProperty, Solid(0xFFC9D2DCu))));

            // Outline
            Selector outline = ClassOf(typeof(Button), "outline");
            // MinHeight 36 lets the button grow with taller content but not shrink below 36, and
            // padding is 14 at the sides and 8 above and below.
            rootInstance.Add(MakeStyle(outline,
                (TemplatedControl.BackgroundProperty, Solid(0xFFFFFFFFu)),
                (TemplatedControl.ForegroundProperty, navy),
                (TemplatedControl.BorderBrushProperty, navy),
                (TemplatedControl.BorderThicknessProperty, new Thickness(1d, 1d, 1d, 1d)),
                (TemplatedControl.CornerRadiusProperty, new CornerRadius(6d, 6d, 6d, 6d)),
                (TemplatedControl.PaddingProperty, new Thickness(14d, 8d, 14d, 8d)),
                (Layoutable.MinHeightProperty, 36d),
                (TemplatedControl.FontSizeProperty, 13d),
                (TemplatedControl.FontWeightProperty, FontWeight.SemiBold),
                (ContentControl.VerticalContentAlignmentProperty, VerticalAlignment.Center),
                (InputElement.CursorProperty, new Cursor(StandardCursorType.Hand))));
            rootInstance.Add(MakeStyle(Presenter(outline),
                (ContentPresenter.BackgroundProperty, Solid(0xFFFFFFFFu)),
                (ContentPresenter.BorderBrushProperty, navy),
                (ContentPresenter.ForegroundProperty, navy),
                (ContentPresenter.CornerRadiusProperty, new CornerRadius(6d, 6d, 6d, 6d))));
            rootInstance.Add(MakeStyle(Presenter(State(outline, ":pointerover")),
                (ContentPresenter.BackgroundProperty, Solid(0xFFE1E6ECu)),
                (ContentPresenter.BorderBrushProperty, navy),
                (ContentPresenter.ForegroundProperty, navy)));
            // Only Background is set here, so while pressed and hovered the border and foreground
            // come from the pointerover style, which sets them to the navy resource.
            rootInstance.Add(MakeStyle(Presenter(State(outline, ":pressed")),
                (ContentPresenter.BackgroundProperty, Solid(0xFFC9D2DCu))));

            // Rich text editor toolbar button
            Selector rteTool = ClassOf(typeof(Button), "rte-tool");
            // A 1-unit border with a transparent brush takes up space on every side without
            // showing. Height is fixed at 26, while MinWidth 30 lets wider content stretch the
            // button.
            rootInstance.Add(MakeStyle(rteTool,
                (TemplatedControl.BackgroundProperty, Solid(0x00FFFFFFu)),
                (TemplatedControl.BorderThicknessProperty, new Thickness(1d, 1d, 1d, 1d)),
                (TemplatedControl.BorderBrushProperty, Solid(0x00FFFFFFu)),
                (TemplatedControl.PaddingProperty, new Thickness(8d, 4d, 8d, 4d)),
                (Layoutable.MinWidthProperty, 30d),
                (Layoutable.HeightProperty, 26d),
                (TemplatedControl.CornerRadiusProperty, new CornerRadius(4d, 4d, 4d, 4d)),
                (InputElement.CursorProperty, new Cursor(StandardCursorType.Hand)),
                (TemplatedControl.ForegroundProperty, navy),
                (TemplatedControl.FontSizeProperty, 13d),
                (ContentControl.HorizontalContentAlignmentProperty, HorizontalAlignment.Center),
                (ContentControl.VerticalContentAlignmentProperty, VerticalAlignment.Center)));
            rootInstance.Add(MakeStyle(Presenter(rteTool),
                (ContentPresenter.BackgroundProperty, Solid(0x00FFFFFFu)),
                (ContentPresenter.CornerRadiusProperty, new CornerRadius(4d, 4d, 4d, 4d))));
            rootInstance.Add(MakeStyle(Presenter(State(rteTool, ":pointerover")),
                (ContentPresenter.BackgroundProperty, Solid(0xFFE1E6ECu))));
            rootInstance.Add(MakeStyle(Presenter(State(rteTool, ":pressed")),
                (ContentPresenter.BackgroundProperty, Solid(0xFFC9D2DCu))));

            // Rich text editor toolbar toggle
            Selector rteToggle = ClassOf(typeof(ToggleButton), "rte-toggle");
            // Targets ToggleButton rather than Button; compared with rte-tool it sets no MinWidth,
            // font size or content alignment.
            rootInstance.Add(MakeStyle(rteToggle,
                (TemplatedControl.BackgroundProperty, Solid(0x00FFFFFFu)),
                (TemplatedControl.BorderThicknessProperty, new Thickness(1d, 1d, 1d, 1d)),
                (TemplatedControl.BorderBrushProperty, Solid(0x00FFFFFFu)),
                (TemplatedControl.PaddingProperty, new Thickness(8d, 4d, 8d, 4d)),
                (Layoutable.HeightProperty, 26d),
                (TemplatedControl.CornerRadiusProperty, new CornerRadius(4d, 4d, 4d, 4d)),
                (InputElement.CursorProperty, new Cursor(StandardCursorType.Hand)),
                (TemplatedControl.ForegroundProperty, navy)));
            rootInstance.Add(MakeStyle(Presenter(rteToggle),
                (ContentPresenter.BackgroundProperty, Solid(0x00FFFFFFu)),
                (ContentPresenter.CornerRadiusProperty, new CornerRadius(4d, 4d, 4d, 4d))));
            rootInstance.Add(MakeStyle(Presenter(State(rteToggle, ":pointerover")),
                (ContentPresenter.BackgroundProperty, Solid(0xFFE1E6ECu))));
            // Added after pointerover, so a checked toggle under the pointer keeps the teal
            // background. The foreground setter uses TextElement.ForegroundProperty rather than
            // ContentPresenter.ForegroundProperty as the other presenter styles do.
            rootInstance.Add(MakeStyle(Presenter(State(rteToggle, ":checked")),
                (ContentPresenter.BackgroundProperty, teal),
                (TextElement.ForegroundProperty, Solid(0xFFFFFFFFu))));
        }

        /// <summary>
        /// Builds a type selector plus a style class, e.g. (typeof(Button), "primary") gives
        /// Button.primary. The null previous selector makes the type the start of the chain.
        /// </summary>
        private static Selector ClassOf(Type controlType, string className)
        {
            return Selectors.Class(Selectors.OfType(null, controlType), className);
        }

        /// <summary>
        /// The pseudo-class is passed with its leading colon, e.g. ":pointerover", and added
        /// through Class on top of the Or of the selector with itself, so it matches the same
        /// controls as the base selector plus that state.
        /// </summary>
        private static Selector State(Selector selector, string pseudoClass)
        {
            // Class adds to a type-and-class selector in place, which would put the state on the
            // shared base selector of every style; wrapping it in an Or (which takes two) leaves the base as it is.
            return Selectors.Class(Selectors.Or(selector, selector), pseudoClass);
        }

        /// <summary>
        /// Moves into the matched control's template and selects ContentPresenter elements there,
        /// e.g. Button.primary becomes Button.primary /template/ ContentPresenter.
        /// </summary>
        private static Selector Presenter(Selector selector)
        {
            return Selectors.OfType(Selectors.Template(selector), typeof(ContentPresenter));
        }

        /// <summary>
        /// The uint is read as ARGB with alpha in the top byte, so 0x00FFFFFF is fully transparent
        /// and any 0xFF... value is opaque.
        /// </summary>
        private static IBrush Solid(uint color)
        {
            return new ImmutableSolidColorBrush(color);
        }

        /// <summary>
        /// Adds one Setter per tuple in the order given; a null value and a repeated property are
        /// both passed through as separate setters.
        /// </summary>
        private static Style MakeStyle(Selector selector, params (AvaloniaProperty Property, object? Value)[] setters)
        {
            Style style = new Style { Selector = selector };
            foreach ((AvaloniaProperty property, object? value) in setters)
            {
                style.Add(new Setter(property, value));
            }
            return style;
        }

        /// <summary>
        /// Looks in the given Styles first, then in the current Application, and treats a found but
        /// null value as not found.
        /// </summary>
        private static object Resource(Styles root, string key)
        {
            // Passing null as the theme variant looks the key up without choosing a theme-specific
            // variant.
            if (root.TryGetResource(key, null, out object? value) && value != null)
            {
                return value;
            }
            Application? app = Application.Current;
            // The application lookup uses its actual theme variant at the moment of this call, and
            // is skipped when there is no current Application.
            if (app != null && app.TryGetResource(key, app.ActualThemeVariant, out value) && value != null)
            {
                return value;
            }
            // Reached when neither source returns a non-null value.
            throw new KeyNotFoundException($"Static resource '{key}' not found.");
        }
    }
}
