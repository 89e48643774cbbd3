/*
 * Builds the visual tree for one row of a team list: a bordered, nine-column grid whose cells show
 * fields of a PortalTeamSummary item and hold two buttons whose commands come from the surrounding
 * TeamPageViewModel. Build_1 creates every control top-down, attaching each to its parent before
 * setting its properties and building its children. It shares one context object with both
 * ProvideValue overloads. That context keeps a stack of parents, through PushParent and PopParent,
 * and a slot for the property currently being resolved, which ProvideValue fills and clears around
 * each static resource lookup and compiled binding. ReadOnlyProperty turns a getter lambda into
 * the property info that each compiled binding path step reads.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using Avalonia;
using Avalonia.Markup.Xaml;
using Avalonia.Styling;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Media;
using Avalonia.Animation;
using Projektanker.Icons.Avalonia;
using Projektanker.Icons.Avalonia.MaterialDesign;
using RenraTor.Desktop.Views.Pages;
namespace RenraTor.Desktop.Views.Pages
{
    public partial class TeamPageView: Avalonia.Controls.UserControl
    {
        private partial class XamlClosure_28
        {
            /// <summary>
            /// Builds one team member row and returns its root Border. Each control is created, put under
            /// its parent, has its properties set, and then its children are built, in that order.
            /// Every BeginInit has a matching EndInit, and every PushParent has a matching
            /// PopParent, nested the same way as the controls. If a new element is added without
            /// keeping these pairs balanced, later resource lookups and bindings resolve against
            /// the wrong parent, and initialization of the outer controls finishes before their
            /// children do.
            /// </summary>
            public static object Build_1(global::System.IServiceProvider serviceProvider)
            {
                // The context returned by CreateContext is the single object that every later step
                // shares. PushParent and PopParent change its parent stack, and both ProvideValue
                // overloads hand it to markup extensions as their service provider. Creating a
                // second context partway through would split that state, so lookups made under it
                // would not see the parents pushed on the first one.
                CompiledAvaloniaXaml.XamlIlContext.Context<global::RenraTor.Desktop.Views.Pages.TeamPageView> ctx = CreateContext(serviceProvider);
                // The root Border is stored on the context as its intermediate root before any
                // child exists. The same object is what the method returns at the very end, so the
                // caller receives the fully built row rather than a copy.
                ctx.IntermediateRoot = new Avalonia.Controls.Border();
                object PopulateTarget = ctx.IntermediateRoot;
                ((System.ComponentModel.ISupportInitialize)PopulateTarget).BeginInit();
                // This cast cannot fail, because the intermediate root was created as a Border two
                // lines earlier. The typed alias lets the Border-specific properties below be set
                // without further casts.
                Avalonia.Controls.Border PopulateTargetCasted = (Avalonia.Controls.Border)PopulateTarget;
                // This is the outermost PushParent. Its matching PopParent is the last one in the
                // method, directly before EndInit on the root. Everything resolved in between sees
                // the Border as an ancestor on the context's parent stack.
                ctx.PushParent(PopulateTargetCasted);
                // These are three aliases of the same Border. PopulateTarget0 is the one whose
                // EndInit closes the root at the end, DataTarget0 is handed to the resource
                // setter, and PopulateTargetCasted0 takes the plain property assignments. Changing
                // one alias to point elsewhere would split the root's initialization across two
                // objects.
                object PopulateTarget0 = PopulateTarget;
                Avalonia.Controls.Border PopulateTargetCasted0 = PopulateTargetCasted;
                Avalonia.Controls.Border DataTarget0 = PopulateTargetCasted;
                // The border brush comes from the static resource key RenraTorGreyLightBrush.
                // ProvideValue resolves it once, here, with BorderBrushProperty as the target and
                // the Border already on the parent stack, so the lookup starts from the row
                // itself. The resolved value and the Border are then passed together to the setter
                // ide.
                CompiledAvaloniaXaml.XamlDynamicSetters.ide(DataTarget0, ProvideValue(ctx, new Avalonia.Markup.Xaml.MarkupExtensions.StaticResourceExtension("RenraTorGreyLightBrush"), Avalonia.Controls.Border.BorderBrushProperty));
                // Only the bottom edge gets a one-pixel line. Rows stacked one above another
                // therefore show a single divider between each pair, not a doubled line, and no
                // line above the first row.
                PopulateTargetCasted0.BorderThickness = new Avalonia.Thickness(0d, 0d, 0d, 1d);
                ((Avalonia.Controls.Decorator)PopulateTargetCasted0).Padding = new Avalonia.Thickness(16d, 10d, 16d, 10d);
                // PopulateTarget1 is yet another alias of the root Border. It is used only to give
                // the Border its single child below.
                Avalonia.Controls.Border PopulateTarget1 = PopulateTargetCasted0;
                // The inner Grid becomes the Border's only child. A Decorator holds exactly one
                // Child, so assigning a second control to Child would replace this grid rather
                // than add beside it. All nine cells of the row live in this grid.
                Avalonia.Controls.Grid PopulateTarget2 = new Avalonia.Controls.Grid();
                object PopulateTarget3 = PopulateTarget2;
                ((System.ComponentModel.ISupportInitialize)PopulateTarget3).BeginInit();
                ((Avalonia.Controls.Decorator)PopulateTarget1).Child = (Avalonia.Controls.Control)PopulateTarget2;
                Avalonia.Controls.Grid PopulateTarget4 = PopulateTarget2;
                Avalonia.Controls.Grid PopulateTargetCasted1 = PopulateTarget4;
                // The grid is pushed while its columns and children are built. Its PopParent is
                // the second-to-last one, just before the grid's EndInit, after every cell has
                // been closed.
                ctx.PushParent(PopulateTargetCasted1);
                Avalonia.Controls.Grid PopulateTargetCasted2 = PopulateTargetCasted1;
                Avalonia.Controls.Grid PopulateTarget6 = PopulateTargetCasted1;
                // Nine column definitions are created, and the Capacity of 9 matches the nine Add
                // calls that follow. Column 0 is a fixed 40 pixels, and the rest share the
                // remaining width by star weight: 1.6, 0.8, 0.6, 0.6, 0.6, 2, 1.6 and 1.6, which
                // adds up to 9.6. For a 1032 pixel wide row, the Border's 16 pixel padding on each
                // side leaves 1000, minus 40 leaves 960, so one star is 100 pixels. Column 1 is
                // then 160 pixels and column 6 is 200.
                Avalonia.Controls.ColumnDefinitions PopulateTargetColl0 = new Avalonia.Controls.ColumnDefinitions();
                ((Avalonia.Collections.AvaloniaList<Avalonia.Controls.ColumnDefinition>)PopulateTargetColl0).Capacity = 9;
                ((Avalonia.Collections.AvaloniaList<Avalonia.Controls.ColumnDefinition>)PopulateTargetColl0).Add(new Avalonia.Controls.ColumnDefinition(new Avalonia.Controls.GridLength(40d, Avalonia.Controls.GridUnitType.Pixel)));
                ((Avalonia.Collections.AvaloniaList<Avalonia.Controls.ColumnDefinition>)PopulateTargetColl0).Add(new Avalonia.Controls.ColumnDefinition(new Avalonia.Controls.GridLength(1.6d, Avalonia.Controls.GridUnitType.Star)));
                ((Avalonia.Collections.AvaloniaList<Avalonia.Controls.ColumnDefinition>)PopulateTargetColl0).Add(new Avalonia.Controls.ColumnDefinition(new Avalonia.Controls.GridLength(0.8d, Avalonia.Controls.GridUnitType.Star)));
                ((Avalonia.Collections.AvaloniaList<Avalonia.Controls.ColumnDefinition>)PopulateTargetColl0).Add(new Avalonia.Controls.ColumnDefinition(new Avalonia.Controls.GridLength(0.6d, Avalonia.Controls.GridUnitType.Star)));
                ((Avalonia.Collections.AvaloniaList<Avalonia.Controls.ColumnDefinition>)PopulateTargetColl0).Add(new Avalonia.Controls.ColumnDefinition(new Avalonia.Controls.GridLength(0.6d, Avalonia.Controls.GridUnitType.Star)));
                ((Avalonia.Collections.AvaloniaList<Avalonia.Controls.ColumnDefinition>)PopulateTargetColl0).Add(new Avalonia.Controls.ColumnDefinition(new Avalonia.Controls.GridLength(0.6d, Avalonia.Controls.GridUnitType.Star)));
                ((Avalonia.Collections.AvaloniaList<Avalonia.Controls.ColumnDefinition>)PopulateTargetColl0).Add(new Avalonia.Controls.ColumnDefinition(new Avalonia.Controls.GridLength(2d, Avalonia.Controls.GridUnitType.Star)));
                ((Avalonia.Collections.AvaloniaList<Avalonia.Controls.ColumnDefinition>)PopulateTargetColl0).Add(new Avalonia.Controls.ColumnDefinition(new Avalonia.Controls.GridLength(1.6d, Avalonia.Controls.GridUnitType.Star)));
                ((Avalonia.Collections.AvaloniaList<Avalonia.Controls.ColumnDefinition>)PopulateTargetColl0).Add(new Avalonia.Controls.ColumnDefinition(new Avalonia.Controls.GridLength(1.6d, Avalonia.Controls.GridUnitType.Star)));
                // Assigning the collection replaces any column definitions the grid had. The
                // SetColumn calls below use indices 0 to 8, one per definition, so adding or
                // removing a column here means renumbering the cells that follow it.
                PopulateTargetCasted2.ColumnDefinitions = PopulateTargetColl0;
                // PopulateTarget6 keeps pointing at the outer row grid for the rest of the method.
                // Every top-level cell is added through PopulateTarget6.Children. This still holds
                // after PopulateTargetCasted1 is reused for the inner badge grid, so cells after
                // that point must not be added through PopulateTargetCasted1.
                Avalonia.Controls.Controls PopulateTarget8 = ((Avalonia.Controls.Panel)PopulateTarget6).Children;
                // This is the activity button in the fixed-width first column. BeginInit is called
                // before it is added to the grid's children, and its EndInit comes only after its
                // icon content is finished.
                Avalonia.Controls.Button PopulateTarget9 = new Avalonia.Controls.Button();
                object PopulateTarget10 = PopulateTarget9;
                ((System.ComponentModel.ISupportInitialize)PopulateTarget10).BeginInit();
                ((Avalonia.Collections.AvaloniaList<Avalonia.Controls.Control>)PopulateTarget8).Add((Avalonia.Controls.Control)PopulateTarget9);
                Avalonia.Controls.Button PopulateTarget11 = PopulateTarget9;
                Avalonia.Controls.Button PopulateTargetCasted3 = PopulateTarget11;
                // The button is pushed before its attached properties, class and bindings are set.
                // The resource lookup for its icon's foreground therefore has the button, the grid
                // and the Border as ancestors on the stack.
                ctx.PushParent(PopulateTargetCasted3);
                // Column 0 is the fixed 40 pixel column, which is wide enough for the icon button
                // without depending on the row width.
                Avalonia.Controls.Grid.SetColumn((Avalonia.Controls.Control)PopulateTargetCasted3, 0);
                Avalonia.Controls.Button PopulateTarget12 = PopulateTargetCasted3;
                ((Avalonia.StyledElement)PopulateTarget12).Classes.Add("iconbtn");
                Avalonia.Controls.Button PopulateTarget13 = PopulateTarget12;
                Avalonia.StyledProperty<global::System.Windows.Input.ICommand> BindingTarget0 = Avalonia.Controls.Button.CommandProperty;
                // The row's own DataContext is a single member summary, so the command has to be taken
                // from elsewhere. This binding climbs to the nearest ItemsControl ancestor (level
                // 0), reads that control's DataContext, and casts it to TeamPageViewModel. If the
                // row is hosted in an ItemsControl whose DataContext is another type, or in no
                // ItemsControl at all, the command stays unset and the button does nothing. A
                // nested ItemsControl placed between the row and the page list would be found
                // first.
                Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindingExtension Binding0 = new Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindingExtension(new Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindings.CompiledBindingPathBuilder(1)
                    .Ancestor(typeof(Avalonia.Controls.ItemsControl), 0)
                        .Property(Avalonia.StyledElement.DataContextProperty, Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindings.PropertyInfoAccessorFactory.CreateAvaloniaPropertyAccessor)
                        .TypeCast<global::RenraTor.Desktop.ViewModels.Pages.TeamPageViewModel>()
                        .Property(ReadOnlyProperty("ViewMemberCommand", (global::RenraTor.Desktop.ViewModels.Pages.TeamPageViewModel _this) => _this.ViewMemberCommand), Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindings.PropertyInfoAccessorFactory.CreateInpcPropertyAccessor)
                    .Build());
                // ProvideValue runs with CommandProperty as the target. The resulting binding is
                // then attached to the button's Command. Because the path starts with an ancestor
                // search, the command can only resolve once the caller has placed the returned
                // Border under an ItemsControl.
                Avalonia.AvaloniaObjectExtensions.Bind((Avalonia.AvaloniaObject)PopulateTarget13,BindingTarget0,ProvideValue(ctx, Binding0, Avalonia.Controls.Button.CommandProperty), null);
                Avalonia.Controls.Button PopulateTarget14 = PopulateTarget13;
                // An empty compiled binding binds to the current DataContext itself. The command
                // parameter is therefore the member summary this row shows, and the page view model can
                // tell which member was clicked.
                Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindingExtension Binding1 = new Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindingExtension();
                // The parameter binding goes through the setter idi with CommandParameterProperty
                // as the target, rather than through Bind as the Command does.
                CompiledAvaloniaXaml.XamlDynamicSetters.idi(PopulateTarget14, ProvideValue(ctx, Binding1, Avalonia.Controls.Button.CommandParameterProperty));
                // The tooltip is a fixed string. It is the only text on this button, because the
                // visible content is just the icon.
                Avalonia.Controls.ToolTip.SetTip((Avalonia.Controls.Control)PopulateTarget13, (object)"View activity");
                ((Avalonia.Layout.Layoutable)PopulateTarget13).VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center;
                Avalonia.Controls.Button PopulateTarget15 = PopulateTarget13;
                // An icon control becomes the button's content. A ContentControl holds one Content
                // object, so setting another value here would replace the icon.
                Projektanker.Icons.Avalonia.Icon PopulateTarget16 = new Projektanker.Icons.Avalonia.Icon();
                object PopulateTarget17 = PopulateTarget16;
                ((System.ComponentModel.ISupportInitialize)PopulateTarget17).BeginInit();
                ((Avalonia.Controls.ContentControl)PopulateTarget15).Content = (object)PopulateTarget16;
                Projektanker.Icons.Avalonia.Icon PopulateTarget18 = PopulateTarget16;
                Projektanker.Icons.Avalonia.Icon PopulateTargetCasted4 = PopulateTarget18;
                // The icon gets its own PushParent and PopParent pair inside the button's pair.
                // The navy foreground lookup below therefore runs with the icon as the innermost
                // parent.
                ctx.PushParent(PopulateTargetCasted4);
                // The icon is chosen by this key string, and the FontSize of 16 sets the size the
                // icon is drawn at.
                PopulateTargetCasted4.Value = "mdi-magnify";
                ((Avalonia.Controls.Primitives.TemplatedControl)PopulateTargetCasted4).FontSize = 16d;
                Projektanker.Icons.Avalonia.Icon PopulateTarget19 = PopulateTargetCasted4;
                // The icon's Foreground comes from the RenraTorNavyBrush resource, resolved once
                // at build time through the setter idd.
                CompiledAvaloniaXaml.XamlDynamicSetters.idd(PopulateTarget19, ProvideValue(ctx, new Avalonia.Markup.Xaml.MarkupExtensions.StaticResourceExtension("RenraTorNavyBrush"), Avalonia.Controls.Primitives.TemplatedControl.ForegroundProperty));
                // The unwinding order is: pop the icon, EndInit the icon, pop the button, EndInit
                // the button. Each child finishes initialization before its parent does, which
                // mirrors the nesting.
                ctx.PopParent();
                ((System.ComponentModel.ISupportInitialize)PopulateTarget17).EndInit();
                ctx.PopParent();
                ((System.ComponentModel.ISupportInitialize)PopulateTarget10).EndInit();
                // This fetches the outer grid's Children again, through PopulateTarget6, for the
                // second cell.
                Avalonia.Controls.Controls PopulateTarget20 = ((Avalonia.Controls.Panel)PopulateTarget6).Children;
                // Column 1 holds a vertical StackPanel with the member's name above the email. The
                // two lines are separated by the 2 pixel Spacing.
                Avalonia.Controls.StackPanel PopulateTarget21 = new Avalonia.Controls.StackPanel();
                object PopulateTarget22 = PopulateTarget21;
                ((System.ComponentModel.ISupportInitialize)PopulateTarget22).BeginInit();
                ((Avalonia.Collections.AvaloniaList<Avalonia.Controls.Control>)PopulateTarget20).Add((Avalonia.Controls.Control)PopulateTarget21);
                Avalonia.Controls.StackPanel PopulateTarget23 = PopulateTarget21;
                Avalonia.Controls.StackPanel PopulateTargetCasted5 = PopulateTarget23;
                ctx.PushParent(PopulateTargetCasted5);
                // The panel sits in the 1.6 star column. The 8 pixel right margin keeps trimmed
                // text from running into the badge column next to it.
                Avalonia.Controls.Grid.SetColumn((Avalonia.Controls.Control)PopulateTargetCasted5, 1);
                PopulateTargetCasted5.Spacing = 2d;
                ((Avalonia.Layout.Layoutable)PopulateTargetCasted5).VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center;
                ((Avalonia.Layout.Layoutable)PopulateTargetCasted5).Margin = new Avalonia.Thickness(0d, 0d, 8d, 0d);
                Avalonia.Controls.StackPanel PopulateTarget24 = PopulateTargetCasted5;
                Avalonia.Controls.StackPanel PopulateTarget25 = PopulateTargetCasted5;
                // PopulateTarget25 and PopulateTarget24 are both the same StackPanel. The first
                // TextBlock is added through one alias and the second through the other.
                Avalonia.Controls.Controls PopulateTarget26 = ((Avalonia.Controls.Panel)PopulateTarget25).Children;
                Avalonia.Controls.TextBlock PopulateTarget27 = new Avalonia.Controls.TextBlock();
                object PopulateTarget28 = PopulateTarget27;
                ((System.ComponentModel.ISupportInitialize)PopulateTarget28).BeginInit();
                ((Avalonia.Collections.AvaloniaList<Avalonia.Controls.Control>)PopulateTarget26).Add((Avalonia.Controls.Control)PopulateTarget27);
                Avalonia.Controls.TextBlock PopulateTarget29 = PopulateTarget27;
                Avalonia.Controls.TextBlock PopulateTargetCasted6 = PopulateTarget29;
                // This TextBlock is pushed before its Text binding is created, so the binding is
                // resolved with the name line as the innermost parent.
                ctx.PushParent(PopulateTargetCasted6);
                // The title binds one way to the item's UserName. A change to UserName on the item
                // updates the text only if the item raises a property-change notification.
                Avalonia.Controls.TextBlock PopulateTarget31 = PopulateTargetCasted6;
                Avalonia.StyledProperty<global::System.String> BindingTarget1 = Avalonia.Controls.TextBlock.TextProperty;
                Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindingExtension Binding2 = new Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindingExtension(new Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindings.CompiledBindingPathBuilder(1)
                    .Property(ReadOnlyProperty("UserName", (global::RenraTor.Desktop.Models.Portal.PortalTeamSummary _this) => _this.UserName), Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindings.PropertyInfoAccessorFactory.CreateInpcPropertyAccessor)
                    .Build());
                // Binding2 has only the UserName step, with no ancestor part, so it reads from the
                // DataContext that the row inherits. That DataContext is expected to be a
                // PortalTeamSummary.
                Avalonia.AvaloniaObjectExtensions.Bind((Avalonia.AvaloniaObject)PopulateTarget31,BindingTarget1,ProvideValue(ctx, Binding2, Avalonia.Controls.TextBlock.TextProperty), null);
                // The name line is 13 pixels and semi-bold, one step larger than the 12 pixel
                // cells and the 11 pixel secondary lines elsewhere in the row.
                PopulateTargetCasted6.FontSize = 13d;
                PopulateTargetCasted6.FontWeight = Avalonia.Media.FontWeight.SemiBold;
                Avalonia.Controls.TextBlock PopulateTarget32 = PopulateTargetCasted6;
                CompiledAvaloniaXaml.XamlDynamicSetters.idb(PopulateTarget32, ProvideValue(ctx, new Avalonia.Markup.Xaml.MarkupExtensions.StaticResourceExtension("RenraTorNavyBrush"), Avalonia.Controls.TextBlock.ForegroundProperty));
                // CharacterEllipsis cuts a name that is too long for the column and ends it with
                // an ellipsis instead of letting it spill. The email line below sets no trimming.
                PopulateTargetCasted6.TextTrimming = Avalonia.Media.TextTrimming.CharacterEllipsis;
                ctx.PopParent();
                ((System.ComponentModel.ISupportInitialize)PopulateTarget28).EndInit();
                Avalonia.Controls.Controls PopulateTarget33 = ((Avalonia.Controls.Panel)PopulateTarget24).Children;
                Avalonia.Controls.TextBlock PopulateTarget34 = new Avalonia.Controls.TextBlock();
                object PopulateTarget35 = PopulateTarget34;
                ((System.ComponentModel.ISupportInitialize)PopulateTarget35).BeginInit();
                ((Avalonia.Collections.AvaloniaList<Avalonia.Controls.Control>)PopulateTarget33).Add((Avalonia.Controls.Control)PopulateTarget34);
                Avalonia.Controls.TextBlock PopulateTarget36 = PopulateTarget34;
                // PopulateTargetCasted6 is reused for every TextBlock that follows. Each new block
                // is assigned to it and pushed before any of its properties are set, so code
                // inserted between an assignment and its PushParent would resolve resources
                // against the previous element.
                PopulateTargetCasted6 = PopulateTarget36;
                ctx.PushParent(PopulateTargetCasted6);
                Avalonia.Controls.TextBlock PopulateTarget38 = PopulateTargetCasted6;
                Avalonia.StyledProperty<global::System.String> BindingTarget2 = Avalonia.Controls.TextBlock.TextProperty;
                Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindingExtension Binding3 = new Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindingExtension(new Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindings.CompiledBindingPathBuilder(1)
                    .Property(ReadOnlyProperty("Email", (global::RenraTor.Desktop.Models.Portal.PortalTeamSummary _this) => _this.Email), Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindings.PropertyInfoAccessorFactory.CreateInpcPropertyAccessor)
                    .Build());
                // Email is bound one way from the same PortalTeamSummary item. It uses 11 pixels
                // and the grey brush so that it reads as the secondary line under the name.
                Avalonia.AvaloniaObjectExtensions.Bind((Avalonia.AvaloniaObject)PopulateTarget38,BindingTarget2,ProvideValue(ctx, Binding3, Avalonia.Controls.TextBlock.TextProperty), null);
                PopulateTargetCasted6.FontSize = 11d;
                Avalonia.Controls.TextBlock PopulateTarget39 = PopulateTargetCasted6;
                CompiledAvaloniaXaml.XamlDynamicSetters.idb(PopulateTarget39, ProvideValue(ctx, new Avalonia.Markup.Xaml.MarkupExtensions.StaticResourceExtension("RenraTorGreyBrush"), Avalonia.Controls.TextBlock.ForegroundProperty));
                ctx.PopParent();
                ((System.ComponentModel.ISupportInitialize)PopulateTarget35).EndInit();
                // This pops the name and email StackPanel and then ends its initialization, after
                // both of its TextBlocks have closed.
                ctx.PopParent();
                ((System.ComponentModel.ISupportInitialize)PopulateTarget22).EndInit();
                Avalonia.Controls.Controls PopulateTarget40 = ((Avalonia.Controls.Panel)PopulateTarget6).Children;
                // Column 2 holds a Grid with no row or column definitions. Neither badge TextBlock
                // gets a SetColumn, so both occupy the same single cell and are drawn on top of
                // each other. Their opposite IsVisible bindings are what keep only one of them
                // showing.
                Avalonia.Controls.Grid PopulateTarget41 = new Avalonia.Controls.Grid();
                object PopulateTarget42 = PopulateTarget41;
                ((System.ComponentModel.ISupportInitialize)PopulateTarget42).BeginInit();
                ((Avalonia.Collections.AvaloniaList<Avalonia.Controls.Control>)PopulateTarget40).Add((Avalonia.Controls.Control)PopulateTarget41);
                Avalonia.Controls.Grid PopulateTarget43 = PopulateTarget41;
                // From here on, PopulateTargetCasted1 refers to the inner badge Grid, not the row
                // grid. The row grid is still reached only through PopulateTarget6.
                PopulateTargetCasted1 = PopulateTarget43;
                ctx.PushParent(PopulateTargetCasted1);
                Avalonia.Controls.Grid.SetColumn((Avalonia.Controls.Control)PopulateTargetCasted1, 2);
                ((Avalonia.Layout.Layoutable)PopulateTargetCasted1).VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center;
                // PopulateTarget44 and PopulateTarget45 are both the badge Grid. Each badge is
                // added to that grid's Children through one of them.
                Avalonia.Controls.Grid PopulateTarget44 = PopulateTargetCasted1;
                Avalonia.Controls.Grid PopulateTarget45 = PopulateTargetCasted1;
                Avalonia.Controls.Controls PopulateTarget46 = ((Avalonia.Controls.Panel)PopulateTarget45).Children;
                Avalonia.Controls.TextBlock PopulateTarget47 = new Avalonia.Controls.TextBlock();
                object PopulateTarget48 = PopulateTarget47;
                ((System.ComponentModel.ISupportInitialize)PopulateTarget48).BeginInit();
                ((Avalonia.Collections.AvaloniaList<Avalonia.Controls.Control>)PopulateTarget46).Add((Avalonia.Controls.Control)PopulateTarget47);
                Avalonia.Controls.TextBlock PopulateTarget49 = PopulateTarget47;
                PopulateTargetCasted6 = PopulateTarget49;
                ctx.PushParent(PopulateTargetCasted6);
                Avalonia.Controls.TextBlock PopulateTarget51 = PopulateTargetCasted6;
                Avalonia.StyledProperty<global::System.String> BindingTarget3 = Avalonia.Controls.TextBlock.TextProperty;
                // The first badge shows Workload in grey and semi-bold.
                Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindingExtension Binding4 = new Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindingExtension(new Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindings.CompiledBindingPathBuilder(1)
                    .Property(ReadOnlyProperty("Workload", (global::RenraTor.Desktop.Models.Portal.PortalTeamSummary _this) => _this.Workload), Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindings.PropertyInfoAccessorFactory.CreateInpcPropertyAccessor)
                    .Build());
                Avalonia.AvaloniaObjectExtensions.Bind((Avalonia.AvaloniaObject)PopulateTarget51,BindingTarget3,ProvideValue(ctx, Binding4, Avalonia.Controls.TextBlock.TextProperty), null);
                PopulateTargetCasted6.FontSize = 12d;
                PopulateTargetCasted6.FontWeight = Avalonia.Media.FontWeight.SemiBold;
                // The IsVisible target is a bool property, and it receives the negated
                // IsHeavyWorkload value from the binding below.
                Avalonia.StyledProperty<global::System.Boolean> BindingTarget4 = Avalonia.Visual.IsVisibleProperty;
                // This visibility binding is the negation of IsHeavyWorkload. The grey badge shows only
                // when IsHeavyWorkload is false, which is the opposite condition from the second badge.
                // If the two conditions ever came from different properties, both badges, or
                // neither, could be visible.
                Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindingExtension Binding5 = new Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindingExtension(new Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindings.CompiledBindingPathBuilder(1)
                    .Not().Property(ReadOnlyProperty("IsHeavyWorkload", (global::RenraTor.Desktop.Models.Portal.PortalTeamSummary _this) => _this.IsHeavyWorkload), Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindings.PropertyInfoAccessorFactory.CreateInpcPropertyAccessor)
                    .Build());
                Avalonia.AvaloniaObjectExtensions.Bind((Avalonia.AvaloniaObject)PopulateTargetCasted6,BindingTarget4,ProvideValue(ctx, Binding5, Avalonia.Visual.IsVisibleProperty), null);
                Avalonia.Controls.TextBlock PopulateTarget52 = PopulateTargetCasted6;
                // The default badge uses the shared grey resource brush, the same brush as the
                // task counts.
                CompiledAvaloniaXaml.XamlDynamicSetters.idb(PopulateTarget52, ProvideValue(ctx, new Avalonia.Markup.Xaml.MarkupExtensions.StaticResourceExtension("RenraTorGreyBrush"), Avalonia.Controls.TextBlock.ForegroundProperty));
                ctx.PopParent();
                ((System.ComponentModel.ISupportInitialize)PopulateTarget48).EndInit();
                // The second badge is added to the same badge Grid. It becomes a later child in
                // the same cell, so when both happen to be visible it is drawn on top.
                Avalonia.Controls.Controls PopulateTarget53 = ((Avalonia.Controls.Panel)PopulateTarget44).Children;
                Avalonia.Controls.TextBlock PopulateTarget54 = new Avalonia.Controls.TextBlock();
                object PopulateTarget55 = PopulateTarget54;
                ((System.ComponentModel.ISupportInitialize)PopulateTarget55).BeginInit();
                ((Avalonia.Collections.AvaloniaList<Avalonia.Controls.Control>)PopulateTarget53).Add((Avalonia.Controls.Control)PopulateTarget54);
                Avalonia.Controls.TextBlock PopulateTarget56 = PopulateTarget54;
                PopulateTargetCasted6 = PopulateTarget56;
                ctx.PushParent(PopulateTargetCasted6);
                Avalonia.Controls.TextBlock PopulateTarget58 = PopulateTargetCasted6;
                Avalonia.StyledProperty<global::System.String> BindingTarget5 = Avalonia.Controls.TextBlock.TextProperty;
                // The second badge shows the same Workload text in bold. Only the styling
                // differs from the first badge.
                Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindingExtension Binding6 = new Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindingExtension(new Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindings.CompiledBindingPathBuilder(1)
                    .Property(ReadOnlyProperty("Workload", (global::RenraTor.Desktop.Models.Portal.PortalTeamSummary _this) => _this.Workload), Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindings.PropertyInfoAccessorFactory.CreateInpcPropertyAccessor)
                    .Build());
                Avalonia.AvaloniaObjectExtensions.Bind((Avalonia.AvaloniaObject)PopulateTarget58,BindingTarget5,ProvideValue(ctx, Binding6, Avalonia.Controls.TextBlock.TextProperty), null);
                PopulateTargetCasted6.FontSize = 12d;
                PopulateTargetCasted6.FontWeight = Avalonia.Media.FontWeight.Bold;
                // This is the same IsVisible target, bound this time to IsHeavyWorkload without
                // negation.
                Avalonia.StyledProperty<global::System.Boolean> BindingTarget6 = Avalonia.Visual.IsVisibleProperty;
                // The second badge is visible only when IsHeavyWorkload is true, the complement of the
                // first badge's condition.
                Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindingExtension Binding7 = new Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindingExtension(new Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindings.CompiledBindingPathBuilder(1)
                    .Property(ReadOnlyProperty("IsHeavyWorkload", (global::RenraTor.Desktop.Models.Portal.PortalTeamSummary _this) => _this.IsHeavyWorkload), Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindings.PropertyInfoAccessorFactory.CreateInpcPropertyAccessor)
                    .Build());
                Avalonia.AvaloniaObjectExtensions.Bind((Avalonia.AvaloniaObject)PopulateTargetCasted6,BindingTarget6,ProvideValue(ctx, Binding7, Avalonia.Visual.IsVisibleProperty), null);
                // Unlike every other text in the row, this badge's Foreground is a fixed opaque
                // colour built inline from ARGB components, not a resource brush. Changing the
                // resource dictionary therefore does not affect it.
                Avalonia.Controls.TextBlock PopulateTarget59 = PopulateTargetCasted6;
                ((Avalonia.Controls.TextBlock)PopulateTarget59).Foreground = new Avalonia.Media.Immutable.ImmutableSolidColorBrush(Avalonia.Media.Color.FromArgb(255, 183, 49, 39));
                ctx.PopParent();
                ((System.ComponentModel.ISupportInitialize)PopulateTarget55).EndInit();
                // This pops the badge Grid and ends its initialization once both badges are
                // complete, returning to the row grid as the current parent.
                ctx.PopParent();
                ((System.ComponentModel.ISupportInitialize)PopulateTarget43).EndInit();
                Avalonia.Controls.Controls PopulateTarget60 = ((Avalonia.Controls.Panel)PopulateTarget6).Children;
                Avalonia.Controls.TextBlock PopulateTarget61 = new Avalonia.Controls.TextBlock();
                object PopulateTarget62 = PopulateTarget61;
                ((System.ComponentModel.ISupportInitialize)PopulateTarget62).BeginInit();
                ((Avalonia.Collections.AvaloniaList<Avalonia.Controls.Control>)PopulateTarget60).Add((Avalonia.Controls.Control)PopulateTarget61);
                Avalonia.Controls.TextBlock PopulateTarget63 = PopulateTarget61;
                PopulateTargetCasted6 = PopulateTarget63;
                ctx.PushParent(PopulateTargetCasted6);
                // Column 3 is a 0.6 star column. In the 960 pixel example above, that is 60 pixels
                // for the FocusTasks text.
                Avalonia.Controls.Grid.SetColumn((Avalonia.Controls.Control)PopulateTargetCasted6, 3);
                Avalonia.Controls.TextBlock PopulateTarget65 = PopulateTargetCasted6;
                Avalonia.StyledProperty<global::System.String> BindingTarget7 = Avalonia.Controls.TextBlock.TextProperty;
                Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindingExtension Binding8 = new Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindingExtension(new Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindings.CompiledBindingPathBuilder(1)
                    .Property(ReadOnlyProperty("FocusTasks", (global::RenraTor.Desktop.Models.Portal.PortalTeamSummary _this) => _this.FocusTasks), Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindings.PropertyInfoAccessorFactory.CreateInpcPropertyAccessor)
                    .Build());
                // FocusTasks is shown exactly as the item provides it. No trimming is set here,
                // so overflow in the 0.6 column is clipped.
                Avalonia.AvaloniaObjectExtensions.Bind((Avalonia.AvaloniaObject)PopulateTarget65,BindingTarget7,ProvideValue(ctx, Binding8, Avalonia.Controls.TextBlock.TextProperty), null);
                // The three count columns share the same 12 pixel size, the same vertical
                // centering and the same grey brush, so they line up as one group across rows.
                PopulateTargetCasted6.FontSize = 12d;
                ((Avalonia.Layout.Layoutable)PopulateTargetCasted6).VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center;
                Avalonia.Controls.TextBlock PopulateTarget66 = PopulateTargetCasted6;
                CompiledAvaloniaXaml.XamlDynamicSetters.idb(PopulateTarget66, ProvideValue(ctx, new Avalonia.Markup.Xaml.MarkupExtensions.StaticResourceExtension("RenraTorGreyBrush"), Avalonia.Controls.TextBlock.ForegroundProperty));
                ctx.PopParent();
                ((System.ComponentModel.ISupportInitialize)PopulateTarget62).EndInit();
                Avalonia.Controls.Controls PopulateTarget67 = ((Avalonia.Controls.Panel)PopulateTarget6).Children;
                Avalonia.Controls.TextBlock PopulateTarget68 = new Avalonia.Controls.TextBlock();
                object PopulateTarget69 = PopulateTarget68;
                ((System.ComponentModel.ISupportInitialize)PopulateTarget69).BeginInit();
                ((Avalonia.Collections.AvaloniaList<Avalonia.Controls.Control>)PopulateTarget67).Add((Avalonia.Controls.Control)PopulateTarget68);
                Avalonia.Controls.TextBlock PopulateTarget70 = PopulateTarget68;
                PopulateTargetCasted6 = PopulateTarget70;
                ctx.PushParent(PopulateTargetCasted6);
                // Column 4, another 0.6 star column, holds PinnedTasks.
                Avalonia.Controls.Grid.SetColumn((Avalonia.Controls.Control)PopulateTargetCasted6, 4);
                Avalonia.Controls.TextBlock PopulateTarget72 = PopulateTargetCasted6;
                Avalonia.StyledProperty<global::System.String> BindingTarget8 = Avalonia.Controls.TextBlock.TextProperty;
                Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindingExtension Binding9 = new Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindingExtension(new Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindings.CompiledBindingPathBuilder(1)
                    .Property(ReadOnlyProperty("PinnedTasks", (global::RenraTor.Desktop.Models.Portal.PortalTeamSummary _this) => _this.PinnedTasks), Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindings.PropertyInfoAccessorFactory.CreateInpcPropertyAccessor)
                    .Build());
                // PinnedTasks is a count; the binding turns it into text.
                Avalonia.AvaloniaObjectExtensions.Bind((Avalonia.AvaloniaObject)PopulateTarget72,BindingTarget8,ProvideValue(ctx, Binding9, Avalonia.Controls.TextBlock.TextProperty), null);
                PopulateTargetCasted6.FontSize = 12d;
                ((Avalonia.Layout.Layoutable)PopulateTargetCasted6).VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center;
                Avalonia.Controls.TextBlock PopulateTarget73 = PopulateTargetCasted6;
                CompiledAvaloniaXaml.XamlDynamicSetters.idb(PopulateTarget73, ProvideValue(ctx, new Avalonia.Markup.Xaml.MarkupExtensions.StaticResourceExtension("RenraTorGreyBrush"), Avalonia.Controls.TextBlock.ForegroundProperty));
                ctx.PopParent();
                ((System.ComponentModel.ISupportInitialize)PopulateTarget69).EndInit();
                Avalonia.Controls.Controls PopulateTarget74 = ((Avalonia.Controls.Panel)PopulateTarget6).Children;
                Avalonia.Controls.TextBlock PopulateTarget75 = new Avalonia.Controls.TextBlock();
                object PopulateTarget76 = PopulateTarget75;
                ((System.ComponentModel.ISupportInitialize)PopulateTarget76).BeginInit();
                ((Avalonia.Collections.AvaloniaList<Avalonia.Controls.Control>)PopulateTarget74).Add((Avalonia.Controls.Control)PopulateTarget75);
                Avalonia.Controls.TextBlock PopulateTarget77 = PopulateTarget75;
                PopulateTargetCasted6 = PopulateTarget77;
                ctx.PushParent(PopulateTargetCasted6);
                // Column 5, the last of the three 0.6 star columns, holds OpenTasks.
                Avalonia.Controls.Grid.SetColumn((Avalonia.Controls.Control)PopulateTargetCasted6, 5);
                Avalonia.Controls.TextBlock PopulateTarget79 = PopulateTargetCasted6;
                Avalonia.StyledProperty<global::System.String> BindingTarget9 = Avalonia.Controls.TextBlock.TextProperty;
                Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindingExtension Binding10 = new Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindingExtension(new Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindings.CompiledBindingPathBuilder(1)
                    .Property(ReadOnlyProperty("OpenTasks", (global::RenraTor.Desktop.Models.Portal.PortalTeamSummary _this) => _this.OpenTasks), Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindings.PropertyInfoAccessorFactory.CreateInpcPropertyAccessor)
                    .Build());
                // OpenTasks is a count bound to a string Text property; the binding turns it into
                // text.
                Avalonia.AvaloniaObjectExtensions.Bind((Avalonia.AvaloniaObject)PopulateTarget79,BindingTarget9,ProvideValue(ctx, Binding10, Avalonia.Controls.TextBlock.TextProperty), null);
                PopulateTargetCasted6.FontSize = 12d;
                ((Avalonia.Layout.Layoutable)PopulateTargetCasted6).VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center;
                Avalonia.Controls.TextBlock PopulateTarget80 = PopulateTargetCasted6;
                CompiledAvaloniaXaml.XamlDynamicSetters.idb(PopulateTarget80, ProvideValue(ctx, new Avalonia.Markup.Xaml.MarkupExtensions.StaticResourceExtension("RenraTorGreyBrush"), Avalonia.Controls.TextBlock.ForegroundProperty));
                ctx.PopParent();
                ((System.ComponentModel.ISupportInitialize)PopulateTarget76).EndInit();
                Avalonia.Controls.Controls PopulateTarget81 = ((Avalonia.Controls.Panel)PopulateTarget6).Children;
                // The link button in column 6 carries a text content instead of an icon and gets
                // no style class. Its look comes entirely from the properties set directly on it.
                Avalonia.Controls.Button PopulateTarget82 = new Avalonia.Controls.Button();
                object PopulateTarget83 = PopulateTarget82;
                ((System.ComponentModel.ISupportInitialize)PopulateTarget83).BeginInit();
                ((Avalonia.Collections.AvaloniaList<Avalonia.Controls.Control>)PopulateTarget81).Add((Avalonia.Controls.Control)PopulateTarget82);
                Avalonia.Controls.Button PopulateTarget84 = PopulateTarget82;
                PopulateTargetCasted3 = PopulateTarget84;
                ctx.PushParent(PopulateTargetCasted3);
                // Column 6 has the largest star weight, 2, because it holds the underlined task
                // title. In the 960 pixel example it is 200 pixels wide.
                Avalonia.Controls.Grid.SetColumn((Avalonia.Controls.Control)PopulateTargetCasted3, 6);
                Avalonia.Controls.Button PopulateTarget86 = PopulateTargetCasted3;
                Avalonia.StyledProperty<global::System.Boolean> BindingTarget10 = Avalonia.Visual.IsVisibleProperty;
                Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindingExtension Binding11 = new Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindingExtension(new Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindings.CompiledBindingPathBuilder(1)
                    .Property(ReadOnlyProperty("HasMostImportantTask", (global::RenraTor.Desktop.Models.Portal.PortalTeamSummary _this) => _this.HasMostImportantTask), Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindings.PropertyInfoAccessorFactory.CreateInpcPropertyAccessor)
                    .Build());
                // The link button's visibility follows the item's HasMostImportantTask value. When it is
                // hidden, the column stays at its star width and is simply empty.
                Avalonia.AvaloniaObjectExtensions.Bind((Avalonia.AvaloniaObject)PopulateTarget86,BindingTarget10,ProvideValue(ctx, Binding11, Avalonia.Visual.IsVisibleProperty), null);
                Avalonia.Controls.Button PopulateTarget87 = PopulateTargetCasted3;
                Avalonia.StyledProperty<global::System.Windows.Input.ICommand> BindingTarget11 = Avalonia.Controls.Button.CommandProperty;
                // The command uses the same ancestor lookup as the activity button. It reaches the
                // nearest ItemsControl's DataContext as TeamPageViewModel and takes
                // OpenMostImportantTaskCommand, with the same failure mode when that ancestor or type is not
                // there.
                Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindingExtension Binding12 = new Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindingExtension(new Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindings.CompiledBindingPathBuilder(1)
                    .Ancestor(typeof(Avalonia.Controls.ItemsControl), 0)
                        .Property(Avalonia.StyledElement.DataContextProperty, Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindings.PropertyInfoAccessorFactory.CreateAvaloniaPropertyAccessor)
                        .TypeCast<global::RenraTor.Desktop.ViewModels.Pages.TeamPageViewModel>()
                        .Property(ReadOnlyProperty("OpenMostImportantTaskCommand", (global::RenraTor.Desktop.ViewModels.Pages.TeamPageViewModel _this) => _this.OpenMostImportantTaskCommand), Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindings.PropertyInfoAccessorFactory.CreateInpcPropertyAccessor)
                    .Build());
                // Like the activity button, this Command binding only resolves after the row is
                // placed under an ItemsControl whose DataContext is a TeamPageViewModel.
                Avalonia.AvaloniaObjectExtensions.Bind((Avalonia.AvaloniaObject)PopulateTarget87,BindingTarget11,ProvideValue(ctx, Binding12, Avalonia.Controls.Button.CommandProperty), null);
                Avalonia.Controls.Button PopulateTarget88 = PopulateTarget87;
                // The parameter is again the row's own member summary, taken through an empty binding.
                Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindingExtension Binding13 = new Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindingExtension();
                // The parameter is passed through the setter idi with CommandParameterProperty as
                // the target, the same way as the first button's parameter.
                CompiledAvaloniaXaml.XamlDynamicSetters.idi(PopulateTarget88, ProvideValue(ctx, Binding13, Avalonia.Controls.Button.CommandParameterProperty));
                ((Avalonia.Controls.Primitives.TemplatedControl)PopulateTarget87).Background = new Avalonia.Media.Immutable.ImmutableSolidColorBrush(Avalonia.Media.Color.FromArgb(0, 255, 255, 255));
                ((Avalonia.Controls.Primitives.TemplatedControl)PopulateTarget87).BorderThickness = new Avalonia.Thickness(0d, 0d, 0d, 0d);
                ((Avalonia.Controls.Primitives.TemplatedControl)PopulateTarget87).Padding = new Avalonia.Thickness(0d, 0d, 0d, 0d);
                ((Avalonia.Layout.Layoutable)PopulateTarget87).HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Left;
                ((Avalonia.Layout.Layoutable)PopulateTarget87).VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center;
                // The background has an alpha of 0, so it is fully transparent, and the border and
                // padding are zero. With these settings the button draws only its TextBlock. Left
                // alignment keeps the clickable area as wide as the text instead of the whole
                // column.
                Avalonia.Controls.ToolTip.SetTip((Avalonia.Controls.Control)PopulateTarget87, (object)"Open task");
                ((Avalonia.Layout.Layoutable)PopulateTarget87).Margin = new Avalonia.Thickness(0d, 0d, 8d, 0d);
                Avalonia.Controls.Button PopulateTarget89 = PopulateTarget87;
                // A TextBlock becomes the button's content, so the underline and trimming set on
                // it below apply to the visible link text.
                Avalonia.Controls.TextBlock PopulateTarget90 = new Avalonia.Controls.TextBlock();
                object PopulateTarget91 = PopulateTarget90;
                ((System.ComponentModel.ISupportInitialize)PopulateTarget91).BeginInit();
                ((Avalonia.Controls.ContentControl)PopulateTarget89).Content = (object)PopulateTarget90;
                Avalonia.Controls.TextBlock PopulateTarget92 = PopulateTarget90;
                PopulateTargetCasted6 = PopulateTarget92;
                // The content TextBlock is pushed inside the button's pair, and the orange
                // resource lookup runs with it as the innermost parent.
                ctx.PushParent(PopulateTargetCasted6);
                // The link text is the member's MostImportantTask, while column 1 shows the
                // member's UserName.
                Avalonia.Controls.TextBlock PopulateTarget94 = PopulateTargetCasted6;
                Avalonia.StyledProperty<global::System.String> BindingTarget12 = Avalonia.Controls.TextBlock.TextProperty;
                Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindingExtension Binding14 = new Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindingExtension(new Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindings.CompiledBindingPathBuilder(1)
                    .Property(ReadOnlyProperty("MostImportantTask", (global::RenraTor.Desktop.Models.Portal.PortalTeamSummary _this) => _this.MostImportantTask), Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindings.PropertyInfoAccessorFactory.CreateInpcPropertyAccessor)
                    .Build());
                Avalonia.AvaloniaObjectExtensions.Bind((Avalonia.AvaloniaObject)PopulateTarget94,BindingTarget12,ProvideValue(ctx, Binding14, Avalonia.Controls.TextBlock.TextProperty), null);
                PopulateTargetCasted6.FontSize = 12d;
                Avalonia.Controls.TextBlock PopulateTarget95 = PopulateTargetCasted6;
                // The orange brush and the underline are what mark this text as clickable. No
                // other text in the row uses them.
                CompiledAvaloniaXaml.XamlDynamicSetters.idb(PopulateTarget95, ProvideValue(ctx, new Avalonia.Markup.Xaml.MarkupExtensions.StaticResourceExtension("RenraTorOrangeBrush"), Avalonia.Controls.TextBlock.ForegroundProperty));
                PopulateTargetCasted6.TextDecorations = Avalonia.Media.TextDecorations.Underline;
                // Ellipsis trimming keeps a long task title inside the 2 star column. This works
                // only because the button is left-aligned and cannot grow wider than the column.
                PopulateTargetCasted6.TextTrimming = Avalonia.Media.TextTrimming.CharacterEllipsis;
                ctx.PopParent();
                ((System.ComponentModel.ISupportInitialize)PopulateTarget91).EndInit();
                ctx.PopParent();
                ((System.ComponentModel.ISupportInitialize)PopulateTarget83).EndInit();
                Avalonia.Controls.Controls PopulateTarget96 = ((Avalonia.Controls.Panel)PopulateTarget6).Children;
                // Column 7 is a two-line StackPanel laid out like column 1: 2 pixel spacing,
                // vertical centering and an 8 pixel right margin before the next column.
                Avalonia.Controls.StackPanel PopulateTarget97 = new Avalonia.Controls.StackPanel();
                object PopulateTarget98 = PopulateTarget97;
                ((System.ComponentModel.ISupportInitialize)PopulateTarget98).BeginInit();
                ((Avalonia.Collections.AvaloniaList<Avalonia.Controls.Control>)PopulateTarget96).Add((Avalonia.Controls.Control)PopulateTarget97);
                Avalonia.Controls.StackPanel PopulateTarget99 = PopulateTarget97;
                PopulateTargetCasted5 = PopulateTarget99;
                ctx.PushParent(PopulateTargetCasted5);
                Avalonia.Controls.Grid.SetColumn((Avalonia.Controls.Control)PopulateTargetCasted5, 7);
                PopulateTargetCasted5.Spacing = 2d;
                ((Avalonia.Layout.Layoutable)PopulateTargetCasted5).VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center;
                ((Avalonia.Layout.Layoutable)PopulateTargetCasted5).Margin = new Avalonia.Thickness(0d, 0d, 8d, 0d);
                Avalonia.Controls.StackPanel PopulateTarget100 = PopulateTargetCasted5;
                Avalonia.Controls.StackPanel PopulateTarget101 = PopulateTargetCasted5;
                // PopulateTarget101 and PopulateTarget100 are both this StackPanel, and each of
                // its two lines is added through one of them.
                Avalonia.Controls.Controls PopulateTarget102 = ((Avalonia.Controls.Panel)PopulateTarget101).Children;
                Avalonia.Controls.TextBlock PopulateTarget103 = new Avalonia.Controls.TextBlock();
                object PopulateTarget104 = PopulateTarget103;
                ((System.ComponentModel.ISupportInitialize)PopulateTarget104).BeginInit();
                ((Avalonia.Collections.AvaloniaList<Avalonia.Controls.Control>)PopulateTarget102).Add((Avalonia.Controls.Control)PopulateTarget103);
                Avalonia.Controls.TextBlock PopulateTarget105 = PopulateTarget103;
                PopulateTargetCasted6 = PopulateTarget105;
                ctx.PushParent(PopulateTargetCasted6);
                Avalonia.Controls.TextBlock PopulateTarget107 = PopulateTargetCasted6;
                Avalonia.StyledProperty<global::System.String> BindingTarget13 = Avalonia.Controls.TextBlock.TextProperty;
                Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindingExtension Binding15 = new Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindingExtension(new Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindings.CompiledBindingPathBuilder(1)
                    .Property(ReadOnlyProperty("HoursLastWeekText", (global::RenraTor.Desktop.Models.Portal.PortalTeamSummary _this) => _this.HoursLastWeekText), Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindings.PropertyInfoAccessorFactory.CreateInpcPropertyAccessor)
                    .Build());
                // HoursLastWeekText is the prominent line, semi-bold and navy. It is not trimmed.
                Avalonia.AvaloniaObjectExtensions.Bind((Avalonia.AvaloniaObject)PopulateTarget107,BindingTarget13,ProvideValue(ctx, Binding15, Avalonia.Controls.TextBlock.TextProperty), null);
                PopulateTargetCasted6.FontSize = 12d;
                PopulateTargetCasted6.FontWeight = Avalonia.Media.FontWeight.SemiBold;
                Avalonia.Controls.TextBlock PopulateTarget108 = PopulateTargetCasted6;
                // This uses the same navy resource as the name line, so the primary figures and
                // the name share one colour.
                CompiledAvaloniaXaml.XamlDynamicSetters.idb(PopulateTarget108, ProvideValue(ctx, new Avalonia.Markup.Xaml.MarkupExtensions.StaticResourceExtension("RenraTorNavyBrush"), Avalonia.Controls.TextBlock.ForegroundProperty));
                ctx.PopParent();
                ((System.ComponentModel.ISupportInitialize)PopulateTarget104).EndInit();
                Avalonia.Controls.Controls PopulateTarget109 = ((Avalonia.Controls.Panel)PopulateTarget100).Children;
                Avalonia.Controls.TextBlock PopulateTarget110 = new Avalonia.Controls.TextBlock();
                object PopulateTarget111 = PopulateTarget110;
                ((System.ComponentModel.ISupportInitialize)PopulateTarget111).BeginInit();
                ((Avalonia.Collections.AvaloniaList<Avalonia.Controls.Control>)PopulateTarget109).Add((Avalonia.Controls.Control)PopulateTarget110);
                Avalonia.Controls.TextBlock PopulateTarget112 = PopulateTarget110;
                PopulateTargetCasted6 = PopulateTarget112;
                ctx.PushParent(PopulateTargetCasted6);
                Avalonia.Controls.TextBlock PopulateTarget114 = PopulateTargetCasted6;
                Avalonia.StyledProperty<global::System.String> BindingTarget14 = Avalonia.Controls.TextBlock.TextProperty;
                Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindingExtension Binding16 = new Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindingExtension(new Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindings.CompiledBindingPathBuilder(1)
                    .Property(ReadOnlyProperty("LogsLastWeekText", (global::RenraTor.Desktop.Models.Portal.PortalTeamSummary _this) => _this.LogsLastWeekText), Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindings.PropertyInfoAccessorFactory.CreateInpcPropertyAccessor)
                    .Build());
                // LogsLastWeekText is the secondary line, size 11 and grey, and is trimmed with an ellipsis
                // when it is too long for the column.
                Avalonia.AvaloniaObjectExtensions.Bind((Avalonia.AvaloniaObject)PopulateTarget114,BindingTarget14,ProvideValue(ctx, Binding16, Avalonia.Controls.TextBlock.TextProperty), null);
                // The secondary line is one size smaller, 11 against 12, and grey, mirroring the
                // email line in column 1.
                PopulateTargetCasted6.FontSize = 11d;
                Avalonia.Controls.TextBlock PopulateTarget115 = PopulateTargetCasted6;
                CompiledAvaloniaXaml.XamlDynamicSetters.idb(PopulateTarget115, ProvideValue(ctx, new Avalonia.Markup.Xaml.MarkupExtensions.StaticResourceExtension("RenraTorGreyBrush"), Avalonia.Controls.TextBlock.ForegroundProperty));
                PopulateTargetCasted6.TextTrimming = Avalonia.Media.TextTrimming.CharacterEllipsis;
                ctx.PopParent();
                ((System.ComponentModel.ISupportInitialize)PopulateTarget111).EndInit();
                ctx.PopParent();
                ((System.ComponentModel.ISupportInitialize)PopulateTarget98).EndInit();
                Avalonia.Controls.Controls PopulateTarget116 = ((Avalonia.Controls.Panel)PopulateTarget6).Children;
                // Column 8 is the last column. Its StackPanel has no right margin, because the
                // Border's 16 pixel right padding already separates it from the row edge.
                Avalonia.Controls.StackPanel PopulateTarget117 = new Avalonia.Controls.StackPanel();
                object PopulateTarget118 = PopulateTarget117;
                ((System.ComponentModel.ISupportInitialize)PopulateTarget118).BeginInit();
                ((Avalonia.Collections.AvaloniaList<Avalonia.Controls.Control>)PopulateTarget116).Add((Avalonia.Controls.Control)PopulateTarget117);
                Avalonia.Controls.StackPanel PopulateTarget119 = PopulateTarget117;
                PopulateTargetCasted5 = PopulateTarget119;
                ctx.PushParent(PopulateTargetCasted5);
                Avalonia.Controls.Grid.SetColumn((Avalonia.Controls.Control)PopulateTargetCasted5, 8);
                PopulateTargetCasted5.Spacing = 2d;
                ((Avalonia.Layout.Layoutable)PopulateTargetCasted5).VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center;
                Avalonia.Controls.StackPanel PopulateTarget120 = PopulateTargetCasted5;
                Avalonia.Controls.StackPanel PopulateTarget121 = PopulateTargetCasted5;
                // PopulateTarget121 and PopulateTarget120 are both this StackPanel, used in turn
                // to add its two lines.
                Avalonia.Controls.Controls PopulateTarget122 = ((Avalonia.Controls.Panel)PopulateTarget121).Children;
                Avalonia.Controls.TextBlock PopulateTarget123 = new Avalonia.Controls.TextBlock();
                object PopulateTarget124 = PopulateTarget123;
                ((System.ComponentModel.ISupportInitialize)PopulateTarget124).BeginInit();
                ((Avalonia.Collections.AvaloniaList<Avalonia.Controls.Control>)PopulateTarget122).Add((Avalonia.Controls.Control)PopulateTarget123);
                Avalonia.Controls.TextBlock PopulateTarget125 = PopulateTarget123;
                PopulateTargetCasted6 = PopulateTarget125;
                ctx.PushParent(PopulateTargetCasted6);
                Avalonia.Controls.TextBlock PopulateTarget127 = PopulateTargetCasted6;
                Avalonia.StyledProperty<global::System.String> BindingTarget15 = Avalonia.Controls.TextBlock.TextProperty;
                Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindingExtension Binding17 = new Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindingExtension(new Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindings.CompiledBindingPathBuilder(1)
                    .Property(ReadOnlyProperty("HoursThisWeekText", (global::RenraTor.Desktop.Models.Portal.PortalTeamSummary _this) => _this.HoursThisWeekText), Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindings.PropertyInfoAccessorFactory.CreateInpcPropertyAccessor)
                    .Build());
                // HoursThisWeekText is the semi-bold navy headline of the added-by column.
                Avalonia.AvaloniaObjectExtensions.Bind((Avalonia.AvaloniaObject)PopulateTarget127,BindingTarget15,ProvideValue(ctx, Binding17, Avalonia.Controls.TextBlock.TextProperty), null);
                PopulateTargetCasted6.FontSize = 12d;
                PopulateTargetCasted6.FontWeight = Avalonia.Media.FontWeight.SemiBold;
                Avalonia.Controls.TextBlock PopulateTarget128 = PopulateTargetCasted6;
                // The headline resource is RenraTorNavyBrush, resolved once, with this TextBlock
                // as the innermost parent.
                CompiledAvaloniaXaml.XamlDynamicSetters.idb(PopulateTarget128, ProvideValue(ctx, new Avalonia.Markup.Xaml.MarkupExtensions.StaticResourceExtension("RenraTorNavyBrush"), Avalonia.Controls.TextBlock.ForegroundProperty));
                ctx.PopParent();
                ((System.ComponentModel.ISupportInitialize)PopulateTarget124).EndInit();
                Avalonia.Controls.Controls PopulateTarget129 = ((Avalonia.Controls.Panel)PopulateTarget120).Children;
                Avalonia.Controls.TextBlock PopulateTarget130 = new Avalonia.Controls.TextBlock();
                object PopulateTarget131 = PopulateTarget130;
                ((System.ComponentModel.ISupportInitialize)PopulateTarget131).BeginInit();
                ((Avalonia.Collections.AvaloniaList<Avalonia.Controls.Control>)PopulateTarget129).Add((Avalonia.Controls.Control)PopulateTarget130);
                Avalonia.Controls.TextBlock PopulateTarget132 = PopulateTarget130;
                PopulateTargetCasted6 = PopulateTarget132;
                ctx.PushParent(PopulateTargetCasted6);
                Avalonia.Controls.TextBlock PopulateTarget134 = PopulateTargetCasted6;
                Avalonia.StyledProperty<global::System.String> BindingTarget16 = Avalonia.Controls.TextBlock.TextProperty;
                Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindingExtension Binding18 = new Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindingExtension(new Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindings.CompiledBindingPathBuilder(1)
                    .Property(ReadOnlyProperty("LogsThisWeekText", (global::RenraTor.Desktop.Models.Portal.PortalTeamSummary _this) => _this.LogsThisWeekText), Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindings.PropertyInfoAccessorFactory.CreateInpcPropertyAccessor)
                    .Build());
                // LogsThisWeekText is the grey secondary line, trimmed to the column width.
                Avalonia.AvaloniaObjectExtensions.Bind((Avalonia.AvaloniaObject)PopulateTarget134,BindingTarget16,ProvideValue(ctx, Binding18, Avalonia.Controls.TextBlock.TextProperty), null);
                PopulateTargetCasted6.FontSize = 11d;
                Avalonia.Controls.TextBlock PopulateTarget135 = PopulateTargetCasted6;
                CompiledAvaloniaXaml.XamlDynamicSetters.idb(PopulateTarget135, ProvideValue(ctx, new Avalonia.Markup.Xaml.MarkupExtensions.StaticResourceExtension("RenraTorGreyBrush"), Avalonia.Controls.TextBlock.ForegroundProperty));
                // Trimming is set after the text and brush, and only on the secondary line. The
                // semi-bold headline above it is not trimmed.
                PopulateTargetCasted6.TextTrimming = Avalonia.Media.TextTrimming.CharacterEllipsis;
                ctx.PopParent();
                ((System.ComponentModel.ISupportInitialize)PopulateTarget131).EndInit();
                // This closes the column 8 StackPanel. The remaining pops unwind the row grid and
                // then the Border, in reverse order of their pushes.
                ctx.PopParent();
                ((System.ComponentModel.ISupportInitialize)PopulateTarget118).EndInit();
                // This pops the row grid and ends its initialization after all nine cells are
                // complete, leaving only the Border on the stack from this method.
                ctx.PopParent();
                ((System.ComponentModel.ISupportInitialize)PopulateTarget3).EndInit();
                // This is the final pop, matching the first push. The Border's EndInit then runs
                // after every descendant has ended its own initialization.
                ctx.PopParent();
                ((System.ComponentModel.ISupportInitialize)PopulateTarget0).EndInit();
                // The returned object is the root Border, the same instance stored as the
                // context's intermediate root.
                return PopulateTarget;
            }

            /// <summary>
            /// This resolves a static resource for one target property. The property is written
            /// into the context, the extension is evaluated with the context as its service
            /// provider, and then the slot is cleared. Because the slot is shared, each call must
            /// clear it before the next lookup sets it again.
            /// </summary>
            private static object ProvideValue(CompiledAvaloniaXaml.XamlIlContext.Context<global::RenraTor.Desktop.Views.Pages.TeamPageView> ctx, Avalonia.Markup.Xaml.MarkupExtensions.StaticResourceExtension extension, object targetProperty)
            {
                ctx.ProvideTargetProperty = targetProperty;
                // The context is passed as the service provider, so the extension can read both
                // the target property just set and the current parent stack.
                object value = extension.ProvideValue((global::System.IServiceProvider)ctx);
                // Clearing the slot keeps a later evaluation from seeing the property of this one.
                ctx.ProvideTargetProperty = null;
                return value;
            }

            /// <summary>
            /// This is the same set, evaluate and clear sequence as the resource overload, but for
            /// compiled bindings. It returns the evaluated binding extension, which the caller then
            /// attaches with Bind or passes to one of the setters.
            /// </summary>
            private static Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindingExtension ProvideValue(CompiledAvaloniaXaml.XamlIlContext.Context<global::RenraTor.Desktop.Views.Pages.TeamPageView> ctx, Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindingExtension binding, object targetProperty)
            {
                ctx.ProvideTargetProperty = targetProperty;
                Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindingExtension value = binding.ProvideValue((global::System.IServiceProvider)ctx);
                ctx.ProvideTargetProperty = null;
                return value;
            }

            /// <summary>
            /// This builds a property description for one binding path step. The name and the
            /// getter are kept, and the value type is taken from TValue. The setter is null, so the
            /// path can read the value but has no way to write back through it. The getter casts
            /// the incoming object to TOwner, so it throws InvalidCastException when given an
            /// object of another type.
            /// </summary>
            private static Avalonia.Data.Core.IPropertyInfo ReadOnlyProperty<TOwner, TValue>(string name, global::System.Func<TOwner, TValue> getter)
                => new Avalonia.Data.Core.ClrPropertyInfo(name, o => getter((TOwner)o), null, typeof(TValue));
        }
    }
}
