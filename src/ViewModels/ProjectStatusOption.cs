namespace RenraTor.Desktop.ViewModels;

/// <summary>
/// Represents a project status option with backend value and display label.
/// </summary>
public sealed record ProjectStatusOption(string Value, string Label)
{
    /// <summary>
    /// Controls without an item template display ToString, so this shows Label instead.
    /// </summary>
    public override string ToString() => Label;
}
