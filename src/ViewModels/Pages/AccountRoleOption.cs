namespace RenraTor.Desktop.ViewModels.Pages;

/// <summary>
/// One entry of the Role select's value/label pairs, shared by the Account page's per-row
/// Role dropdown (<see cref="AccountUserRowViewModel"/>).
/// The saved value is the raw lowercase role string the portal expects; the label is what
/// the dropdown shows.
/// </summary>
public sealed record AccountRoleOption(string Value, string Label)
{
    /// <summary>
    /// The three roles the portal recognises, in admin → projectmanager → user order.
    /// </summary>
    public static IReadOnlyList<AccountRoleOption> All { get; } =
    [
        new("admin", "Admin"),
        new("projectmanager", "Project Manager"),
        new("user", "User"),
    ];

    /// <summary>
    /// Finds the option for a raw role value, case-insensitively, falling back
    /// to <c>user</c> (the lowest privilege) for any role string the portal returns that
    /// isn't in <see cref="All"/>.
    /// </summary>
    public static AccountRoleOption For(string? value) =>
        All.FirstOrDefault(option => string.Equals(option.Value, value, StringComparison.OrdinalIgnoreCase))
        ?? All[^1];

    /// <summary>
    /// Returning Label makes text-rendered dropdown items read "Project Manager" rather than the
    /// record's default member listing or the raw "projectmanager".
    /// </summary>
    public override string ToString() => Label;
}
