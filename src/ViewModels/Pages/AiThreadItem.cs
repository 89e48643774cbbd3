using CommunityToolkit.Mvvm.ComponentModel;
using RenraTor.Desktop.Models.Portal;

namespace RenraTor.Desktop.ViewModels.Pages;

/// <summary>
/// One AI Studio thread in the list. <see cref="Title"/> is edited here and copied to
/// <see cref="Source"/> when the thread is renamed.
/// </summary>
public sealed partial class AiThreadItem : ObservableObject
{
    public AiThreadItem(PortalAiThread source)
    {
        Source = source;
        _title = source.Title;
    }

    public PortalAiThread Source { get; }

    [ObservableProperty] private string _title;

    /// <summary>The thread's latest question, or its module when it has none yet.</summary>
    public string Preview => Source.Requests.OrderBy(r => r.CreateDate).LastOrDefault()?.Prompt ?? Source.Module;

    /// <summary>When the latest question was asked, or when the thread was created.</summary>
    public DateTimeOffset UpdatedAt => Source.Requests.Count > 0 ? Source.Requests.Max(r => r.CreateDate) : Source.CreateDate;
}
