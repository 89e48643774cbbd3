using System.Windows.Input;
using Avalonia.Data.Core;
using RenraTor.Desktop.Models.Portal;
using RenraTor.Desktop.ViewModels;

namespace CompiledAvaloniaXaml;

/// <summary>
/// The properties the hand-kept view code binds by compiled path: each method returns the
/// <see cref="IPropertyInfo"/> of the member its call site shows.
/// </summary>
public static partial class XamlIlHelpers
{
    // EditTaskWindow: the staff picker's item (name, grey email).
    public static IPropertyInfo fhl() => ReadOnly<PortalAccountUser, string>(nameof(PortalAccountUser.FullName), u => u.FullName);
    public static IPropertyInfo fkw() => ReadOnly<PortalAccountUser, string>(nameof(PortalAccountUser.Email), u => u.Email);

    // EditTaskWindow: the client picker's item (name, grey email).
    public static IPropertyInfo fmb() => ReadOnly<PortalClient, string>(nameof(PortalClient.Name), c => c.Name);
    public static IPropertyInfo fme() => ReadOnly<PortalClient, string>(nameof(PortalClient.Email), c => c.Email);

    // EditTaskWindow: the staff and client assignee cards (avatar initials, name, email, LEADER badge).
    public static IPropertyInfo flf() => ReadOnly<PortalAssignee, string>(nameof(PortalAssignee.Initials), a => a.Initials);
    public static IPropertyInfo flh() => ReadOnly<PortalAssignee, string>(nameof(PortalAssignee.Name), a => a.Name);
    public static IPropertyInfo flk() => ReadOnly<PortalAssignee, string>(nameof(PortalAssignee.Email), a => a.Email);
    public static IPropertyInfo fln() => ReadOnly<PortalAssignee, bool>(nameof(PortalAssignee.IsLeader), a => a.IsLeader);

    // EditTaskWindow: the cards' remove buttons.
    public static IPropertyInfo flp() => ReadOnly<EditTaskViewModel, ICommand>(nameof(EditTaskViewModel.RemoveStaffAssigneeCommand), vm => vm.RemoveStaffAssigneeCommand);
    public static IPropertyInfo fmk() => ReadOnly<EditTaskViewModel, ICommand>(nameof(EditTaskViewModel.RemoveClientAssigneeCommand), vm => vm.RemoveClientAssigneeCommand);

    private static IPropertyInfo ReadOnly<TOwner, TValue>(string name, Func<TOwner, TValue> getter) =>
        new ClrPropertyInfo(name, o => getter((TOwner)o), null, typeof(TValue));
}
