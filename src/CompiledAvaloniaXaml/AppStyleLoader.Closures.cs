/*
 * Holds the factories behind the brand resource dictionary. Each Build_n takes a service provider
 * and returns a new immutable solid brush made from one of eight named palette constants. The two
 * Singleton classes stand for the brand-resource and common-style contexts. After the seven
 * single-colour brand brushes, the control overrides reuse the same palette in state groups:
 * backgrounds stay White, OffWhite or GreyLight, borders move from GreyLight to Grey on
 * pointer-over and to Teal on focus, and text stays Navy.
 */
using Avalonia.Media;
using Avalonia.Media.Immutable;

namespace CompiledAvaloniaXaml
{
    public partial class AppStyleLoader
    {
        /// <summary>Marks the brand resources' context; it serves no services of its own.</summary>
        private sealed class BrandColorClosure
        {
            /// <summary>
            /// One static instance per class, created once per process when the class is first
            /// used.
            /// </summary>
            public static readonly BrandColorClosure Singleton = new();
        }

        /// <summary>Marks the common styles' context; it serves no services of its own.</summary>
        private sealed class CommonStylesClosure
        {
            public static readonly CommonStylesClosure Singleton = new();
        }

        /// <summary>
        /// The deferred brushes of PopulateBrandResources, in the order it adds them: the seven
        /// brand brushes, then the Fluent text box, combo box and date picker overrides drawn from
        /// the same palette.
        /// </summary>
        private static class BrandBrushClosure
        {
            /// <summary>
            /// Color.FromUInt32 reads each constant as a packed ARGB value. Changing a constant
            /// here recolours every brush that uses it.
            /// </summary>
            private const uint Navy = 4278202974, NavyDark = 4279058275, Teal = 4278232742, Orange = 4293949485,
                OffWhite = 4294309882, Grey = 4284181372, GreyLight = 4292994796, White = 4294967295;

            /// <summary>
            /// Each call allocates a new brush. The return type is object so every Build_n has the
            /// same factory shape.
            /// </summary>
            private static object Brush(uint color) => new ImmutableSolidColorBrush(Color.FromUInt32(color));

            /// <summary>
            /// The seven brand brushes, one per palette colour from Navy to GreyLight. None of
            /// these factories consult the service provider.
            /// </summary>
            public static object Build_1(IServiceProvider sp) => Brush(Navy);
            public static object Build_2(IServiceProvider sp) => Brush(NavyDark);
            public static object Build_3(IServiceProvider sp) => Brush(Teal);
            public static object Build_4(IServiceProvider sp) => Brush(Orange);
            public static object Build_5(IServiceProvider sp) => Brush(OffWhite);
            public static object Build_6(IServiceProvider sp) => Brush(Grey);
            public static object Build_7(IServiceProvider sp) => Brush(GreyLight);
            // TextControlBackground, PointerOver, Focused, Disabled
            public static object Build_8(IServiceProvider sp) => Brush(White);
            public static object Build_9(IServiceProvider sp) => Brush(White);
            public static object Build_10(IServiceProvider sp) => Brush(White);
            /// <summary>
            /// The disabled text box background is OffWhite rather than White, so disabled fields
            /// look set apart.
            /// </summary>
            public static object Build_11(IServiceProvider sp) => Brush(OffWhite);
            // TextControlBorderBrush, PointerOver, Focused, Disabled
            public static object Build_12(IServiceProvider sp) => Brush(GreyLight);
            public static object Build_13(IServiceProvider sp) => Brush(Grey);
            /// <summary>
            /// A focused text box gets a Teal border, the same Teal used for the selection
            /// highlight.
            /// </summary>
            public static object Build_14(IServiceProvider sp) => Brush(Teal);
            public static object Build_15(IServiceProvider sp) => Brush(GreyLight);
            // TextControlForeground, PointerOver, Focused
            public static object Build_16(IServiceProvider sp) => Brush(Navy);
            public static object Build_17(IServiceProvider sp) => Brush(Navy);
            /// <summary>
            /// The text colour is Navy in every state, and the placeholder colour below is Grey in
            /// every state.
            /// </summary>
            public static object Build_18(IServiceProvider sp) => Brush(Navy);
            // TextControlPlaceholderForeground, PointerOver, Focused
            public static object Build_19(IServiceProvider sp) => Brush(Grey);
            public static object Build_20(IServiceProvider sp) => Brush(Grey);
            public static object Build_21(IServiceProvider sp) => Brush(Grey);
            // TextControlSelectionHighlightColor
            public static object Build_22(IServiceProvider sp) => Brush(Teal);
            // ComboBoxBackground, PointerOver, Pressed, Focused
            public static object Build_23(IServiceProvider sp) => Brush(White);
            public static object Build_24(IServiceProvider sp) => Brush(OffWhite);
            /// <summary>
            /// A pressed combo box darkens to GreyLight, and a focused one returns to White.
            /// </summary>
            public static object Build_25(IServiceProvider sp) => Brush(GreyLight);
            public static object Build_26(IServiceProvider sp) => Brush(White);
            // ComboBoxBorderBrush, PointerOver, Pressed, Focused
            public static object Build_27(IServiceProvider sp) => Brush(GreyLight);
            public static object Build_28(IServiceProvider sp) => Brush(Grey);
            public static object Build_29(IServiceProvider sp) => Brush(Teal);
            /// <summary>
            /// Pressed and focused combo box borders are both Teal.
            /// </summary>
            public static object Build_30(IServiceProvider sp) => Brush(Teal);
            // DatePickerButtonBackground, PointerOver, Pressed, Focused
            public static object Build_31(IServiceProvider sp) => Brush(White);
            /// <summary>
            /// The date picker button repeats the combo box's eight values in the same order, so
            /// the two controls match in each state. Changing one group without the other makes
            /// them differ.
            /// </summary>
            public static object Build_32(IServiceProvider sp) => Brush(OffWhite);
            public static object Build_33(IServiceProvider sp) => Brush(GreyLight);
            public static object Build_34(IServiceProvider sp) => Brush(White);
            // DatePickerButtonBorderBrush, PointerOver, Pressed, Focused
            public static object Build_35(IServiceProvider sp) => Brush(GreyLight);
            public static object Build_36(IServiceProvider sp) => Brush(Grey);
            public static object Build_37(IServiceProvider sp) => Brush(Teal);
            public static object Build_38(IServiceProvider sp) => Brush(Teal);
        }
    }
}
