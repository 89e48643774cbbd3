/*
 * One instance serves one note id. `LoadAsync` fetches that note's revisions and replaces
 * `Revisions` with them, newest first. `Loaded` turns true after the first attempt finishes,
 * whether it succeeded or failed, which is what lets `ShowNoRevisions` become true. Each
 * `NoteRevisionItem` carries its own `Show` flag for the view's expander.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using RenraTor.Desktop.Api;
using RenraTor.Desktop.Models.Portal;

namespace RenraTor.Desktop.ViewModels.Pages;

/// <summary>
/// Per-log-item view-model that mirrors the employee portal's "View
/// History" affordance. LoadAsync() fetches the revision set, newest
/// first; each revision exposes a Show toggle that the view binds its
/// expander visibility to so items don't open all at once.
/// </summary>
public sealed partial class NoteHistoryViewModel : ObservableObject
{
    private readonly IPortalApi _portal;
    private readonly Guid _noteId;

    public NoteHistoryViewModel(IPortalApi portal, Guid noteId)
    {
        _portal = portal;
        _noteId = noteId;
        Revisions = new ObservableCollection<NoteRevisionItem>();
    }

    public ObservableCollection<NoteRevisionItem> Revisions { get; }

    [ObservableProperty] private bool _isLoading;
    [ObservableProperty, NotifyPropertyChangedFor(nameof(ShowNoRevisions))]
    private bool _loaded;
    [ObservableProperty] private string? _errorMessage;

    public bool ShowNoRevisions => Loaded && Revisions.Count == 0;

    public async Task LoadAsync(CancellationToken ct = default)
    {
        IsLoading = true;
        ErrorMessage = null;
        try
        {
            var rows = await _portal.GetNoteRevisionsAsync(_noteId, ct).ConfigureAwait(true);
            // The list is cleared only after the fetch returns, so a failed load keeps the
            // previous revisions.
            Revisions.Clear();
            foreach (var row in rows.OrderByDescending(r => r.RevisionDate))
                Revisions.Add(new NoteRevisionItem(row));
        }
        catch (OperationCanceledException) { throw; }
        catch
        {
            ErrorMessage = "Couldn't load revision history.";
        }
        finally
        {
            // This `finally` also runs when cancellation is rethrown, so `Loaded` turns true even
            // then.
            IsLoading = false;
            Loaded = true;
            // This notification is raised by hand. `Loaded` notifies only when it changes, so on a
            // second load it stays true and stays silent, while `Revisions.Count` may have
            // changed.
            OnPropertyChanged(nameof(ShowNoRevisions));
        }
    }
}

public sealed partial class NoteRevisionItem : ObservableObject
{
    /// <summary>
    /// `Show` starts false, so every revision begins collapsed.
    /// </summary>
    public NoteRevisionItem(PortalNoteRevision source) { Source = source; }
    public PortalNoteRevision Source { get; }
    [ObservableProperty] private bool _show;
}
