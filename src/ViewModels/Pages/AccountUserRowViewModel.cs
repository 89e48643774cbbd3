using CommunityToolkit.Mvvm.ComponentModel;
using RenraTor.Desktop.Models.Portal;

namespace RenraTor.Desktop.ViewModels.Pages;

/// <summary>
/// One editable row of the Account directory. Holds an observable working copy of the row's
/// role + support so the grid can bind two-way without mutating the shared
/// <see cref="PortalAccountUser"/> model until a save is applied.
/// </summary>
public sealed partial class AccountUserRowViewModel : ObservableObject
{
    private readonly Func<AccountUserRowViewModel, Task> _onEdited;
    /// <summary>
    /// This is set only inside RevertFromModel, so a rollback never calls _onEdited and starts
    /// another save.
    /// </summary>
    private bool _suppress;

    public AccountUserRowViewModel(PortalAccountUser model, bool isSelf, Func<AccountUserRowViewModel, Task> onEdited)
    {
        Model = model;
        IsSelf = isSelf;
        _onEdited = onEdited;

        // Setting the backing fields bypasses the generated setters, so building a row raises no
        // edit. An unknown role shows as User.
        _selectedRole = AccountRoleOption.For(model.Role);
        _support = model.Support;
    }

    public PortalAccountUser Model { get; }

    /// <summary>True when this row is the signed-in account — delete is blocked.</summary>
    public bool IsSelf { get; }

    public string FullName => Model.FullName;
    public string Initials => Model.Initials;
    public string Email => Model.Email;
    public string NameDisplay => IsSelf ? $"{Model.FullName} (you)" : Model.FullName;

    /// <summary>Full Admin/Project Manager/User option set.</summary>
    public IReadOnlyList<AccountRoleOption> RoleOptions => AccountRoleOption.All;

    [ObservableProperty]
    private AccountRoleOption _selectedRole;

    [ObservableProperty]
    private bool _support;

    /// <summary>True while a save for this row is in flight — disables its inputs/delete.</summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanRemove))]
    private bool _isBusy;

    /// <summary>
    /// True when the Delete button has been clicked once and is awaiting confirmation.
    /// </summary>
    [ObservableProperty]
    private bool _confirmingRemove;

    public bool CanRemove => !IsSelf && !IsBusy;

    /// <summary>Writes the working copy back onto the underlying model ahead of a save.</summary>
    public void ApplyToModel()
    {
        // After this, Model holds the edited values. RevertFromModel only undoes the edit if
        // Model's earlier values are put back first.
        Model.Role = SelectedRole.Value;
        Model.Support = Support;
    }

    /// <summary>
    /// Reverts the working copy from the model's values without raising an edit —
    /// used by the rollback path after a failed save.
    /// </summary>
    public void RevertFromModel()
    {
        _suppress = true;
        try
        {
            SelectedRole = AccountRoleOption.For(Model.Role);
            Support = Model.Support;
        }
        finally
        {
            _suppress = false;
        }
    }

    partial void OnSelectedRoleChanged(AccountRoleOption value)
    {
        // A null selection is ignored rather than saved.
        if (_suppress || value is null)
        {
            return;
        }

        // Each change starts its own save without awaiting it. Changing role and support quickly
        // starts two saves.
        _ = _onEdited(this);
    }

    partial void OnSupportChanged(bool value)
    {
        if (_suppress)
        {
            return;
        }

        _ = _onEdited(this);
    }
}
