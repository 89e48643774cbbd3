/*
 * Code-behind for the tickets page that builds its own layout in code and wires itself to
 * whichever tickets view model becomes its DataContext. Edit and new requests from that view model
 * open modal editor windows owned by the hosting window, and their results are handed back to the
 * view model. A check-box click sends an attention flag straight to the portal API. Each handler
 * reports exceptions under its own label instead of letting them escape.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Interactivity;
using Avalonia.Media;
using Microsoft.Extensions.DependencyInjection;
using RenraTor.Desktop.Api;
using RenraTor.Desktop.Models.Portal;
using RenraTor.Desktop.ViewModels;
using RenraTor.Desktop.ViewModels.Pages;

namespace RenraTor.Desktop.Views.Pages;

public partial class TicketsPageView : UserControl
{
    /// <summary>
    /// The view model whose events are currently subscribed, kept so they can be detached on the
    /// next DataContext change.
    /// </summary>
    private TicketsPageViewModel? _wired;

    public TicketsPageView()
    {
        BuildLayout(this);
        // Every DataContext change re-runs the wiring.
        DataContextChanged += (_, _) => WireUp();
    }

    private void WireUp()
    {
        // Detaching first stops a replaced view model from still opening dialogs here. Re-setting
        // the same view model leaves exactly one subscription.
        if (_wired is not null)
        {
            _wired.EditRequested -= OnEditRequested;
            _wired.NewRequested -= OnNewRequested;
        }
        // Any other DataContext type casts to null and leaves nothing wired.
        _wired = DataContext as TicketsPageViewModel;
        if (_wired is not null)
        {
            _wired.EditRequested += OnEditRequested;
            _wired.NewRequested += OnNewRequested;
        }
    }

    private async void OnEditRequested(object? sender, PortalTask task)
    {
        try
        {
            // The dialog needs a Window owner, so this returns quietly when the view isn't hosted
            // in one.
            if (App.Services is null || TopLevel.GetTopLevel(this) is not Window owner || sender is not TicketsPageViewModel vm) return;
            var editor = new EditTaskWindow(App.Services.GetRequiredService<EditTaskViewModel>(), task, isTicket: true);
            // Completes when the window closes. The result is null when it closes without a saved
            // ticket.
            var updated = await editor.ShowDialog<PortalTask?>(owner);
            // Deletion is checked before the result, so a deleted ticket is removed even if a
            // value came back.
            if (editor.WasDeleted) vm.ApplyDelete(task.TaskId);
            else if (updated is not null) vm.ApplyUpdate(updated);
        }
        catch (Exception ex) { ErrorReporter.Capture("Tickets.OpenTicket", ex); }
    }

    private async void OnNewRequested(object? sender, EventArgs e)
    {
        try
        {
            if (App.Services is null || TopLevel.GetTopLevel(this) is not Window owner || sender is not TicketsPageViewModel vm) return;
            var created = await NewTaskWindow.ShowAsync(owner, App.Services, isTicket: true);
            // Awaited so that failures while applying the new ticket reach the catch.
            if (created is not null) await vm.ApplyCreatedAsync(created);
        }
        catch (Exception ex) { ErrorReporter.Capture("Tickets.NewTicket", ex); }
    }

    /// <summary>
    /// The needs-attention check box of <see cref="TicketsPageXamlBuilders.BuildCheckBox"/> (bound
    /// one-way): a click sets the flag for the row's assignee on the portal.
    /// </summary>
    private async void OnAttentionClick(object? sender, RoutedEventArgs e)
    {
        try
        {
            if (App.Services is null || sender is not CheckBox { DataContext: PortalAssignee row } box) return;
            // IsChecked is nullable, so an indeterminate state is sent as false.
            await App.Services.GetRequiredService<IPortalApi>().SetTaskAttentionAsync(row.TaskId, row.UserId, box.IsChecked == true);
        }
        catch (Exception ex) { ErrorReporter.Capture("Tickets.SetAttention", ex); }
    }

    private static partial class TicketsPageXamlBuilders
    {
        public static WrapPanel BuildWrapPanelRoot()
        {
            var panel = new WrapPanel();
            // Template priority sits below a local value, so a later direct assignment still
            // overrides this orientation.
            panel.SetValue(WrapPanel.OrientationProperty, Orientation.Horizontal, BindingPriority.Template);
            return panel;
        }

        public static CheckBox BuildRightAlignedCheckBox()
        {
            var checkBox = new CheckBox();
            checkBox.Bind(ContentControl.ContentProperty, new Binding("Name"));
            checkBox.Margin = new Thickness(0, 0, 18, 6);
            // Two-way, so ticking the box writes IsSelected back to the bound item.
            checkBox.Bind(ToggleButton.IsCheckedProperty, new Binding("IsSelected") { Mode = BindingMode.TwoWay });
            return checkBox;
        }

        public static TextBlock BuildEllipsizedTextBlock()
        {
            var textBlock = new TextBlock();
            textBlock.Bind(TextBlock.TextProperty, new Binding("Title"));
            // Long titles end in an ellipsis instead of wrapping.
            textBlock.TextTrimming = TextTrimming.CharacterEllipsis;
            return textBlock;
        }

        public static CheckBox BuildBottomSpacedCheckBox()
        {
            var checkBox = new CheckBox();
            checkBox.Bind(ContentControl.ContentProperty, new Binding("Name"));
            checkBox.Margin = new Thickness(0, 0, 0, 2);
            checkBox.Bind(ToggleButton.IsCheckedProperty, new Binding("IsSelected") { Mode = BindingMode.TwoWay });
            return checkBox;
        }
    }
}
