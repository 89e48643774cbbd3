/*
 * Builds two sets of Avalonia resources in code: a resource dictionary holding seven named brand
 * colours plus 38 entries built lazily, and a Styles collection with four style rules. The lazy
 * entries are keyed for text controls, combo boxes and date-picker buttons, and the rules target
 * bordered cards, two classes of small label text and tab items. Each set has a Populate method
 * that fills an instance the caller already holds and a Create method that makes a fresh instance
 * and passes it to Populate. Both Populate methods follow the same order: build a loading context
 * rooted at the target, push the target as parent, add the entries, pop it, then complete the
 * context's name scope. The common styles look up brushes by keys that the brand dictionary
 * defines, so those keys must be resolvable when PopulateCommonStyles runs.
 */
#pragma warning disable 1416, 1618
namespace CompiledAvaloniaXaml
{
    [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
    public partial class AppStyleLoader {
        
        /// <summary>
        /// Fills an existing dictionary rather than making one, so a caller that already owns the
        /// instance can load into it directly. A null rootInstance passes the capacity check at the
        /// top, because the as-cast yields null, and then fails at the first Add.
        /// </summary>
        public static unsafe void PopulateBrandResources(global::System.IServiceProvider sp, global::Avalonia.Controls.ResourceDictionary rootInstance)
        {
            // The context carries the caller's service provider, a one-element object array and
            // the base URI of the source markup; deferred entries below capture this same context,
            // so it outlives this method.
            var context = new global::CompiledAvaloniaXaml.XamlIlContext.Context<global::Avalonia.Controls.ResourceDictionary>(sp, new object[] { BrandColorClosure.Singleton }, "avares://RenraTor.Desktop/Styles/Brand.axaml");
            // RootObject and IntermediateRoot both point at the dictionary being filled, which
            // lets markup extensions and deferred factories find the root through the context.
            context.RootObject = rootInstance;
            context.IntermediateRoot = rootInstance;
            var __avaloniaXamlIlRoot = rootInstance;
            var __avaloniaXamlIlParent0 = __avaloniaXamlIlRoot;
            // The parent stack is what lookups walk to find enclosing objects; this push is
            // balanced by the PopParent after the block, and every later step assumes the
            // dictionary is on top.
            context.PushParent(__avaloniaXamlIlParent0);
            var __avaloniaXamlIlParent1 = __avaloniaXamlIlParent0;
            {
                // The as-cast only gates the capacity hint; the Add calls below use the parent
                // variable directly.
                var __avaloniaXamlIlCollection0 = __avaloniaXamlIlParent1 as global::Avalonia.Controls.ResourceDictionary;
                if ((__avaloniaXamlIlCollection0 != null)) {
                    // Reserves room for 45 more entries: 7 plain colours plus 38 deferred brushes
                    // (Build_1 through Build_38). The figure is only a hint, so adding an entry
                    // without updating it still works, and the dictionary simply grows.
                    __avaloniaXamlIlCollection0.EnsureCapacity(__avaloniaXamlIlCollection0.Count + 45);
                }
                // Plain colours are stored as Color values created now from packed 32-bit numbers,
                // unlike the brush keys below, which are produced later by factories.
                __avaloniaXamlIlParent1.Add("RenraTorNavy", global::Avalonia.Media.Color.FromUInt32(4278202974));
                __avaloniaXamlIlParent1.Add("RenraTorNavyDark", global::Avalonia.Media.Color.FromUInt32(4279058275));
                __avaloniaXamlIlParent1.Add("RenraTorTeal", global::Avalonia.Media.Color.FromUInt32(4278232742));
                __avaloniaXamlIlParent1.Add("RenraTorOrange", global::Avalonia.Media.Color.FromUInt32(4293949485));
                __avaloniaXamlIlParent1.Add("RenraTorOffWhite", global::Avalonia.Media.Color.FromUInt32(4294309882));
                __avaloniaXamlIlParent1.Add("RenraTorGrey", global::Avalonia.Media.Color.FromUInt32(4284181372));
                __avaloniaXamlIlParent1.Add("RenraTorGreyLight", global::Avalonia.Media.Color.FromUInt32(4292994796));
                // AddDeferred stores a factory in place of a value. The function pointer is
                // wrapped together with the shared context, so the object is created by
                // BrandBrushClosure.Build_1 when the key is first requested rather than during
                // this load.
                __avaloniaXamlIlParent1.AddDeferred("RenraTorNavyBrush", global::Avalonia.Markup.Xaml.XamlIl.Runtime.XamlIlRuntimeHelpers.DeferredTransformationFactoryV3<object>((nint)(delegate*<global::System.IServiceProvider, object>)&BrandBrushClosure.Build_1, context));
                __avaloniaXamlIlParent1.AddDeferred("RenraTorNavyDarkBrush", global::Avalonia.Markup.Xaml.XamlIl.Runtime.XamlIlRuntimeHelpers.DeferredTransformationFactoryV3<object>((nint)(delegate*<global::System.IServiceProvider, object>)&BrandBrushClosure.Build_2, context));
                __avaloniaXamlIlParent1.AddDeferred("RenraTorTealBrush", global::Avalonia.Markup.Xaml.XamlIl.Runtime.XamlIlRuntimeHelpers.DeferredTransformationFactoryV3<object>((nint)(delegate*<global::System.IServiceProvider, object>)&BrandBrushClosure.Build_3, context));
                __avaloniaXamlIlParent1.AddDeferred("RenraTorOrangeBrush", global::Avalonia.Markup.Xaml.XamlIl.Runtime.XamlIlRuntimeHelpers.DeferredTransformationFactoryV3<object>((nint)(delegate*<global::System.IServiceProvider, object>)&BrandBrushClosure.Build_4, context));
                __avaloniaXamlIlParent1.AddDeferred("RenraTorOffWhiteBrush", global::Avalonia.Markup.Xaml.XamlIl.Runtime.XamlIlRuntimeHelpers.DeferredTransformationFactoryV3<object>((nint)(delegate*<global::System.IServiceProvider, object>)&BrandBrushClosure.Build_5, context));
                __avaloniaXamlIlParent1.AddDeferred("RenraTorGreyBrush", global::Avalonia.Markup.Xaml.XamlIl.Runtime.XamlIlRuntimeHelpers.DeferredTransformationFactoryV3<object>((nint)(delegate*<global::System.IServiceProvider, object>)&BrandBrushClosure.Build_6, context));
                __avaloniaXamlIlParent1.AddDeferred("RenraTorGreyLightBrush", global::Avalonia.Markup.Xaml.XamlIl.Runtime.XamlIlRuntimeHelpers.DeferredTransformationFactoryV3<object>((nint)(delegate*<global::System.IServiceProvider, object>)&BrandBrushClosure.Build_7, context));
                // From here the keys switch from brand-prefixed names to control resource names,
                // still in the same Build_N sequence; each key maps to exactly one numbered
                // builder, so reordering lines must keep key and number paired.
                __avaloniaXamlIlParent1.AddDeferred("TextControlBackground", global::Avalonia.Markup.Xaml.XamlIl.Runtime.XamlIlRuntimeHelpers.DeferredTransformationFactoryV3<object>((nint)(delegate*<global::System.IServiceProvider, object>)&BrandBrushClosure.Build_8, context));
                __avaloniaXamlIlParent1.AddDeferred("TextControlBackgroundPointerOver", global::Avalonia.Markup.Xaml.XamlIl.Runtime.XamlIlRuntimeHelpers.DeferredTransformationFactoryV3<object>((nint)(delegate*<global::System.IServiceProvider, object>)&BrandBrushClosure.Build_9, context));
                __avaloniaXamlIlParent1.AddDeferred("TextControlBackgroundFocused", global::Avalonia.Markup.Xaml.XamlIl.Runtime.XamlIlRuntimeHelpers.DeferredTransformationFactoryV3<object>((nint)(delegate*<global::System.IServiceProvider, object>)&BrandBrushClosure.Build_10, context));
                __avaloniaXamlIlParent1.AddDeferred("TextControlBackgroundDisabled", global::Avalonia.Markup.Xaml.XamlIl.Runtime.XamlIlRuntimeHelpers.DeferredTransformationFactoryV3<object>((nint)(delegate*<global::System.IServiceProvider, object>)&BrandBrushClosure.Build_11, context));
                __avaloniaXamlIlParent1.AddDeferred("TextControlBorderBrush", global::Avalonia.Markup.Xaml.XamlIl.Runtime.XamlIlRuntimeHelpers.DeferredTransformationFactoryV3<object>((nint)(delegate*<global::System.IServiceProvider, object>)&BrandBrushClosure.Build_12, context));
                __avaloniaXamlIlParent1.AddDeferred("TextControlBorderBrushPointerOver", global::Avalonia.Markup.Xaml.XamlIl.Runtime.XamlIlRuntimeHelpers.DeferredTransformationFactoryV3<object>((nint)(delegate*<global::System.IServiceProvider, object>)&BrandBrushClosure.Build_13, context));
                __avaloniaXamlIlParent1.AddDeferred("TextControlBorderBrushFocused", global::Avalonia.Markup.Xaml.XamlIl.Runtime.XamlIlRuntimeHelpers.DeferredTransformationFactoryV3<object>((nint)(delegate*<global::System.IServiceProvider, object>)&BrandBrushClosure.Build_14, context));
                __avaloniaXamlIlParent1.AddDeferred("TextControlBorderBrushDisabled", global::Avalonia.Markup.Xaml.XamlIl.Runtime.XamlIlRuntimeHelpers.DeferredTransformationFactoryV3<object>((nint)(delegate*<global::System.IServiceProvider, object>)&BrandBrushClosure.Build_15, context));
                __avaloniaXamlIlParent1.AddDeferred("TextControlForeground", global::Avalonia.Markup.Xaml.XamlIl.Runtime.XamlIlRuntimeHelpers.DeferredTransformationFactoryV3<object>((nint)(delegate*<global::System.IServiceProvider, object>)&BrandBrushClosure.Build_16, context));
                __avaloniaXamlIlParent1.AddDeferred("TextControlForegroundPointerOver", global::Avalonia.Markup.Xaml.XamlIl.Runtime.XamlIlRuntimeHelpers.DeferredTransformationFactoryV3<object>((nint)(delegate*<global::System.IServiceProvider, object>)&BrandBrushClosure.Build_17, context));
                __avaloniaXamlIlParent1.AddDeferred("TextControlForegroundFocused", global::Avalonia.Markup.Xaml.XamlIl.Runtime.XamlIlRuntimeHelpers.DeferredTransformationFactoryV3<object>((nint)(delegate*<global::System.IServiceProvider, object>)&BrandBrushClosure.Build_18, context));
                __avaloniaXamlIlParent1.AddDeferred("TextControlPlaceholderForeground", global::Avalonia.Markup.Xaml.XamlIl.Runtime.XamlIlRuntimeHelpers.DeferredTransformationFactoryV3<object>((nint)(delegate*<global::System.IServiceProvider, object>)&BrandBrushClosure.Build_19, context));
                __avaloniaXamlIlParent1.AddDeferred("TextControlPlaceholderForegroundPointerOver", global::Avalonia.Markup.Xaml.XamlIl.Runtime.XamlIlRuntimeHelpers.DeferredTransformationFactoryV3<object>((nint)(delegate*<global::System.IServiceProvider, object>)&BrandBrushClosure.Build_20, context));
                __avaloniaXamlIlParent1.AddDeferred("TextControlPlaceholderForegroundFocused", global::Avalonia.Markup.Xaml.XamlIl.Runtime.XamlIlRuntimeHelpers.DeferredTransformationFactoryV3<object>((nint)(delegate*<global::System.IServiceProvider, object>)&BrandBrushClosure.Build_21, context));
                __avaloniaXamlIlParent1.AddDeferred("TextControlSelectionHighlightColor", global::Avalonia.Markup.Xaml.XamlIl.Runtime.XamlIlRuntimeHelpers.DeferredTransformationFactoryV3<object>((nint)(delegate*<global::System.IServiceProvider, object>)&BrandBrushClosure.Build_22, context));
                // Combo box entries follow the same deferred pattern with builders 23 through 30,
                // covering background and border in four interaction states each.
                __avaloniaXamlIlParent1.AddDeferred("ComboBoxBackground", global::Avalonia.Markup.Xaml.XamlIl.Runtime.XamlIlRuntimeHelpers.DeferredTransformationFactoryV3<object>((nint)(delegate*<global::System.IServiceProvider, object>)&BrandBrushClosure.Build_23, context));
                __avaloniaXamlIlParent1.AddDeferred("ComboBoxBackgroundPointerOver", global::Avalonia.Markup.Xaml.XamlIl.Runtime.XamlIlRuntimeHelpers.DeferredTransformationFactoryV3<object>((nint)(delegate*<global::System.IServiceProvider, object>)&BrandBrushClosure.Build_24, context));
                __avaloniaXamlIlParent1.AddDeferred("ComboBoxBackgroundPressed", global::Avalonia.Markup.Xaml.XamlIl.Runtime.XamlIlRuntimeHelpers.DeferredTransformationFactoryV3<object>((nint)(delegate*<global::System.IServiceProvider, object>)&BrandBrushClosure.Build_25, context));
                __avaloniaXamlIlParent1.AddDeferred("ComboBoxBackgroundFocused", global::Avalonia.Markup.Xaml.XamlIl.Runtime.XamlIlRuntimeHelpers.DeferredTransformationFactoryV3<object>((nint)(delegate*<global::System.IServiceProvider, object>)&BrandBrushClosure.Build_26, context));
                __avaloniaXamlIlParent1.AddDeferred("ComboBoxBorderBrush", global::Avalonia.Markup.Xaml.XamlIl.Runtime.XamlIlRuntimeHelpers.DeferredTransformationFactoryV3<object>((nint)(delegate*<global::System.IServiceProvider, object>)&BrandBrushClosure.Build_27, context));
                __avaloniaXamlIlParent1.AddDeferred("ComboBoxBorderBrushPointerOver", global::Avalonia.Markup.Xaml.XamlIl.Runtime.XamlIlRuntimeHelpers.DeferredTransformationFactoryV3<object>((nint)(delegate*<global::System.IServiceProvider, object>)&BrandBrushClosure.Build_28, context));
                __avaloniaXamlIlParent1.AddDeferred("ComboBoxBorderBrushPressed", global::Avalonia.Markup.Xaml.XamlIl.Runtime.XamlIlRuntimeHelpers.DeferredTransformationFactoryV3<object>((nint)(delegate*<global::System.IServiceProvider, object>)&BrandBrushClosure.Build_29, context));
                __avaloniaXamlIlParent1.AddDeferred("ComboBoxBorderBrushFocused", global::Avalonia.Markup.Xaml.XamlIl.Runtime.XamlIlRuntimeHelpers.DeferredTransformationFactoryV3<object>((nint)(delegate*<global::System.IServiceProvider, object>)&BrandBrushClosure.Build_30, context));
                // Date-picker button entries use builders 31 through 38, the last of the 38
                // deferred entries counted in the capacity hint.
                __avaloniaXamlIlParent1.AddDeferred("DatePickerButtonBackground", global::Avalonia.Markup.Xaml.XamlIl.Runtime.XamlIlRuntimeHelpers.DeferredTransformationFactoryV3<object>((nint)(delegate*<global::System.IServiceProvider, object>)&BrandBrushClosure.Build_31, context));
                __avaloniaXamlIlParent1.AddDeferred("DatePickerButtonBackgroundPointerOver", global::Avalonia.Markup.Xaml.XamlIl.Runtime.XamlIlRuntimeHelpers.DeferredTransformationFactoryV3<object>((nint)(delegate*<global::System.IServiceProvider, object>)&BrandBrushClosure.Build_32, context));
                __avaloniaXamlIlParent1.AddDeferred("DatePickerButtonBackgroundPressed", global::Avalonia.Markup.Xaml.XamlIl.Runtime.XamlIlRuntimeHelpers.DeferredTransformationFactoryV3<object>((nint)(delegate*<global::System.IServiceProvider, object>)&BrandBrushClosure.Build_33, context));
                __avaloniaXamlIlParent1.AddDeferred("DatePickerButtonBackgroundFocused", global::Avalonia.Markup.Xaml.XamlIl.Runtime.XamlIlRuntimeHelpers.DeferredTransformationFactoryV3<object>((nint)(delegate*<global::System.IServiceProvider, object>)&BrandBrushClosure.Build_34, context));
                __avaloniaXamlIlParent1.AddDeferred("DatePickerButtonBorderBrush", global::Avalonia.Markup.Xaml.XamlIl.Runtime.XamlIlRuntimeHelpers.DeferredTransformationFactoryV3<object>((nint)(delegate*<global::System.IServiceProvider, object>)&BrandBrushClosure.Build_35, context));
                __avaloniaXamlIlParent1.AddDeferred("DatePickerButtonBorderBrushPointerOver", global::Avalonia.Markup.Xaml.XamlIl.Runtime.XamlIlRuntimeHelpers.DeferredTransformationFactoryV3<object>((nint)(delegate*<global::System.IServiceProvider, object>)&BrandBrushClosure.Build_36, context));
                __avaloniaXamlIlParent1.AddDeferred("DatePickerButtonBorderBrushPressed", global::Avalonia.Markup.Xaml.XamlIl.Runtime.XamlIlRuntimeHelpers.DeferredTransformationFactoryV3<object>((nint)(delegate*<global::System.IServiceProvider, object>)&BrandBrushClosure.Build_37, context));
                __avaloniaXamlIlParent1.AddDeferred("DatePickerButtonBorderBrushFocused", global::Avalonia.Markup.Xaml.XamlIl.Runtime.XamlIlRuntimeHelpers.DeferredTransformationFactoryV3<object>((nint)(delegate*<global::System.IServiceProvider, object>)&BrandBrushClosure.Build_38, context));
            }
            // Pops the dictionary pushed before the block, leaving the context's parent stack
            // empty again.
            context.PopParent();
            // A name scope is attached only when the root is a StyledElement; a ResourceDictionary
            // is not one, so for this root only the else branch runs. Either way the scope is
            // completed so that no further names can be registered.
            if ((object)__avaloniaXamlIlParent0 is global::Avalonia.StyledElement elt0) {
                global::Avalonia.Controls.NameScope.SetNameScope(elt0, context.AvaloniaNameScope); context.AvaloniaNameScope.Complete();
            }
            else context.AvaloniaNameScope.Complete();
        }
        
        /// <summary>
        /// Convenience entry point: a new empty dictionary is filled by PopulateBrandResources and
        /// returned, so it holds exactly the 45 entries added there.
        /// </summary>
        public static global::Avalonia.Controls.ResourceDictionary CreateBrandResources(global::System.IServiceProvider sp)
        {
            var rootInstance = new global::Avalonia.Controls.ResourceDictionary();
            PopulateBrandResources(sp, rootInstance);
            return rootInstance;
        }
        
        /// <summary>
        /// Same loading sequence as the brand dictionary, but the root is a Styles collection and
        /// the children are Style objects, each with its own setters.
        /// </summary>
        public static unsafe void PopulateCommonStyles(global::System.IServiceProvider sp, global::Avalonia.Styling.Styles rootInstance)
        {
            // The base URI differs from the brand loader's, and the object array holds
            // CommonStylesClosure.Singleton instead of the brand closure.
            var context = new global::CompiledAvaloniaXaml.XamlIlContext.Context<global::Avalonia.Styling.Styles>(sp, new object[] { CommonStylesClosure.Singleton }, "avares://RenraTor.Desktop/Styles/Common.axaml");
            context.RootObject = rootInstance;
            context.IntermediateRoot = rootInstance;
            var __avaloniaXamlIlRoot = rootInstance;
            var __avaloniaXamlIlParent0 = __avaloniaXamlIlRoot;
            context.PushParent(__avaloniaXamlIlParent0);
            var __avaloniaXamlIlParent1 = __avaloniaXamlIlParent0;
            {
                {
                    {
                        // Builds the selector equivalent to Border.card: OfType with a null
                        // previous selector matches any Border, and Class then narrows it to
                        // elements that carry the card class.
                        var __avaloniaXamlIlSelector1_1 = global::Avalonia.Styling.Selectors.Class(global::Avalonia.Styling.Selectors.OfType(null, typeof(global::Avalonia.Controls.Border)), "card");
                        {
                            // Each Style is pushed while its setters are built, so a
                            // StaticResource lookup inside it sees the style, then the Styles
                            // root, on the parent stack.
                            var __avaloniaXamlIlParent5 = new global::Avalonia.Styling.Style { Selector = __avaloniaXamlIlSelector1_1 };
                            context.PushParent(__avaloniaXamlIlParent5);
                            // Literal setter values are built directly; only the border brush
                            // below needs a lookup and so gets its own push, pop and
                            // target-property sequence.
                            __avaloniaXamlIlParent5.Add(new global::Avalonia.Styling.Setter(global::Avalonia.Controls.Border.BackgroundProperty, new global::Avalonia.Media.Immutable.ImmutableSolidColorBrush(4294967295)));
                            {
                                // The setter is created empty and its Property is set before the
                                // value is resolved, because the resource lookup needs to know
                                // which property it fills.
                                var __avaloniaXamlIlSetter8 = new global::Avalonia.Styling.Setter();
                                var __avaloniaXamlIlParent6 = __avaloniaXamlIlSetter8;
                                context.PushParent(__avaloniaXamlIlParent6);
                                __avaloniaXamlIlParent6.Property = global::Avalonia.Controls.Border.BorderBrushProperty;
                                {
                                    // ProvideTargetProperty tells the StaticResource extension
                                    // which property it is filling, so the value it returns can
                                    // match that property.
                                    context.ProvideTargetProperty = global::Avalonia.Controls.Border.BorderBrushProperty;
                                    // Resolves the brush once, at load time, by key. The key is
                                    // one of the deferred brand entries, so it must already be
                                    // reachable through the parent stack or the service provider
                                    // when this line runs.
                                    __avaloniaXamlIlParent6.Value = new global::Avalonia.Markup.Xaml.MarkupExtensions.StaticResourceExtension("RenraTorGreyLightBrush").ProvideValue(context);
                                    // Cleared straight away so that a later extension on this
                                    // context does not see a stale target property.
                                    context.ProvideTargetProperty = null;
                                }
                                // Pops the setter, so the style is back on top before the setter
                                // is added to it.
                                context.PopParent();
                                __avaloniaXamlIlParent5.Add(__avaloniaXamlIlSetter8);
                            }
                            // Thickness with four equal values of 1 gives a uniform one-unit
                            // border; CornerRadius(8) rounds all four corners equally.
                            __avaloniaXamlIlParent5.Add(new global::Avalonia.Styling.Setter(global::Avalonia.Controls.Border.BorderThicknessProperty, new global::Avalonia.Thickness(1, 1, 1, 1)));
                            __avaloniaXamlIlParent5.Add(new global::Avalonia.Styling.Setter(global::Avalonia.Controls.Border.CornerRadiusProperty, new global::Avalonia.CornerRadius(8)));
                            // PaddingProperty is taken from Decorator, the class Border inherits
                            // it from, so the setter still applies to the Border.card style.
                            __avaloniaXamlIlParent5.Add(new global::Avalonia.Styling.Setter(global::Avalonia.Controls.Decorator.PaddingProperty, new global::Avalonia.Thickness(16, 16, 16, 16)));
                            context.PopParent();
                            // The finished style is added to the root only after its own
                            // PopParent, keeping pushes and pops nested.
                            __avaloniaXamlIlParent1.Add(__avaloniaXamlIlParent5);
                        }
                        // Same pattern as the card rule: it matches TextBlock elements carrying
                        // the th class.
                        var __avaloniaXamlIlSelector9_9 = global::Avalonia.Styling.Selectors.Class(global::Avalonia.Styling.Selectors.OfType(null, typeof(global::Avalonia.Controls.TextBlock)), "th");
                        {
                            var __avaloniaXamlIlParent10 = new global::Avalonia.Styling.Style { Selector = __avaloniaXamlIlSelector9_9 };
                            context.PushParent(__avaloniaXamlIlParent10);
                            // The value is written as 10d because Setter stores an object; an int
                            // literal would be boxed as an int and would not match the
                            // double-typed font size property.
                            __avaloniaXamlIlParent10.Add(new global::Avalonia.Styling.Setter(global::Avalonia.Controls.TextBlock.FontSizeProperty, 10d));
                            __avaloniaXamlIlParent10.Add(new global::Avalonia.Styling.Setter(global::Avalonia.Controls.TextBlock.FontWeightProperty, global::Avalonia.Media.FontWeight.SemiBold));
                            {
                                var __avaloniaXamlIlSetter16 = new global::Avalonia.Styling.Setter();
                                var __avaloniaXamlIlParent11 = __avaloniaXamlIlSetter16;
                                context.PushParent(__avaloniaXamlIlParent11);
                                __avaloniaXamlIlParent11.Property = global::Avalonia.Controls.TextBlock.ForegroundProperty;
                                {
                                    context.ProvideTargetProperty = global::Avalonia.Controls.TextBlock.ForegroundProperty;
                                    // Looks up the grey brush by key, using the same set-target,
                                    // resolve, clear sequence as the card's border brush.
                                    __avaloniaXamlIlParent11.Value = new global::Avalonia.Markup.Xaml.MarkupExtensions.StaticResourceExtension("RenraTorGreyBrush").ProvideValue(context);
                                    context.ProvideTargetProperty = null;
                                }
                                context.PopParent();
                                __avaloniaXamlIlParent10.Add(__avaloniaXamlIlSetter16);
                            }
                            context.PopParent();
                            __avaloniaXamlIlParent1.Add(__avaloniaXamlIlParent10);
                        }
                        // The field-label rule repeats the th rule's three setters exactly;
                        // changing one does not change the other.
                        var __avaloniaXamlIlSelector17_17 = global::Avalonia.Styling.Selectors.Class(global::Avalonia.Styling.Selectors.OfType(null, typeof(global::Avalonia.Controls.TextBlock)), "field-label");
                        {
                            var __avaloniaXamlIlParent18 = new global::Avalonia.Styling.Style { Selector = __avaloniaXamlIlSelector17_17 };
                            context.PushParent(__avaloniaXamlIlParent18);
                            __avaloniaXamlIlParent18.Add(new global::Avalonia.Styling.Setter(global::Avalonia.Controls.TextBlock.FontSizeProperty, 10d));
                            __avaloniaXamlIlParent18.Add(new global::Avalonia.Styling.Setter(global::Avalonia.Controls.TextBlock.FontWeightProperty, global::Avalonia.Media.FontWeight.SemiBold));
                            {
                                var __avaloniaXamlIlSetter24 = new global::Avalonia.Styling.Setter();
                                var __avaloniaXamlIlParent19 = __avaloniaXamlIlSetter24;
                                context.PushParent(__avaloniaXamlIlParent19);
                                __avaloniaXamlIlParent19.Property = global::Avalonia.Controls.TextBlock.ForegroundProperty;
                                {
                                    context.ProvideTargetProperty = global::Avalonia.Controls.TextBlock.ForegroundProperty;
                                    __avaloniaXamlIlParent19.Value = new global::Avalonia.Markup.Xaml.MarkupExtensions.StaticResourceExtension("RenraTorGreyBrush").ProvideValue(context);
                                    context.ProvideTargetProperty = null;
                                }
                                context.PopParent();
                                __avaloniaXamlIlParent18.Add(__avaloniaXamlIlSetter24);
                            }
                            context.PopParent();
                            __avaloniaXamlIlParent1.Add(__avaloniaXamlIlParent18);
                        }
                        // This rule holds only literal values, so it is built with an initializer
                        // and is never pushed onto the parent stack; no lookup inside it needs to
                        // find it.
                        var __object19 = new global::Avalonia.Styling.Style() {Selector = global::Avalonia.Styling.Selectors.OfType(null, typeof(global::Avalonia.Controls.TabItem))};
                        __object19.Add(new global::Avalonia.Styling.Setter(global::Avalonia.Controls.Primitives.TemplatedControl.FontSizeProperty, 12d));
                        __object19.Add(new global::Avalonia.Styling.Setter(global::Avalonia.Layout.Layoutable.MinHeightProperty, 32d));
                        // Thickness(10, 4, 10, 4) is left, top, right, bottom: 10 units of
                        // horizontal padding and 4 of vertical.
                        __object19.Add(new global::Avalonia.Styling.Setter(global::Avalonia.Controls.Primitives.TemplatedControl.PaddingProperty, new global::Avalonia.Thickness(10, 4, 10, 4)));
                        __avaloniaXamlIlParent1.Add(__object19);
                    }
                }
            }
            // Balances the push of the Styles root made before the rule blocks.
            context.PopParent();
            // Styles is not a StyledElement either, so the else branch runs here as well and the
            // name scope is only completed.
            if ((object)__avaloniaXamlIlParent0 is global::Avalonia.StyledElement elt0) {
                global::Avalonia.Controls.NameScope.SetNameScope(elt0, context.AvaloniaNameScope); context.AvaloniaNameScope.Complete();
            }
            else context.AvaloniaNameScope.Complete();
        }
        
        /// <summary>
        /// Makes a new Styles collection and fills it through PopulateCommonStyles. Its
        /// StaticResource lookups still need the brand keys to be reachable through the supplied
        /// service provider.
        /// </summary>
        public static global::Avalonia.Styling.Styles CreateCommonStyles(global::System.IServiceProvider sp)
        {
            var rootInstance = new global::Avalonia.Styling.Styles();
            PopulateCommonStyles(sp, rootInstance);
            return rootInstance;
        }
        
    }
}
#pragma warning restore 1416, 1618
