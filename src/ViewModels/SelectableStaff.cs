using CommunityToolkit.Mvvm.ComponentModel;
using RenraTor.Desktop.Models.Portal;

namespace RenraTor.Desktop.ViewModels;

public sealed partial class SelectableStaff : ObservableObject
{
    public SelectableStaff(PortalAccountUser user)
    {
        User = user;
    }

    public PortalAccountUser User { get; }

    /// <summary>
    /// Prefer the human name. Portal payloads occasionally come back without one
    /// — fall back to the email so the dialog never shows an empty row.
    /// </summary>
    public string DisplayName
    {
        get
        {
            if (!string.IsNullOrWhiteSpace(User.FullName))
            {
                return User.FullName;
            }

            // A null or blank email shows "(no name)".
            return string.IsNullOrWhiteSpace(User.Email) ? "(no name)" : User.Email;
        }
    }

    /// <summary>
    /// The toolkit generates the public IsSelected property, with change notification, from this
    /// field.
    /// </summary>
    [ObservableProperty]
    private bool _isSelected;
}
