using CommunityToolkit.Mvvm.ComponentModel;

namespace RenraTor.Desktop.ViewModels.Pages;

/// <summary>One entry of a check list filter (a status or a tag).</summary>
public sealed partial class SelectableOption : ObservableObject
{
    public SelectableOption(string value, string label)
    {
        Value = value;
        Label = label;
    }

    /// <summary>What the lookup sends, e.g. the status key "inprogress".</summary>
    public string Value { get; }

    public string Label { get; }

    [ObservableProperty] private bool _isSelected;
}
