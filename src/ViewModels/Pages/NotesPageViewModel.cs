/*
 * Backs the notes page by keeping a master list of the user's notes and deriving the visible Notes
 * collection from it in ApplyFilter, which applies the notebook filter and the search text, sorts
 * newest first and keeps at most 500 rows. One note is selected at a time, and its title, HTML and
 * tags are copied into editor properties. Each new selection cancels the previous background loads
 * and starts a fresh detail load and tag load against the portal API. Every write first checks
 * connectivity, then calls the portal and patches the local lists rather than reloading
 * everything. Three guard flags stop the property-changed handlers from starting moves or
 * refilters while collections are rebuilt in code.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using RenraTor.Desktop.Api;
using System.Linq;
using RenraTor.Desktop.Auth;
using RenraTor.Desktop.Models;
using RenraTor.Desktop.Models.Portal;
using RenraTor.Desktop.Services;

namespace RenraTor.Desktop.ViewModels.Pages;

/// <summary>
/// Notes page: a filterable note list with a rich-text editor, notebooks and tags.
/// One note is open at a time; edits are saved explicitly via the Save command.
///
/// The full note body and its tags load in the background when a note is opened so navigation
/// stays responsive.
/// </summary>
public sealed partial class NotesPageViewModel : PageViewModel
{
    private readonly IPortalApi _portal;
    private readonly AuthState _auth;
    private readonly HybridDataService _hybrid;
    /// <summary>
    /// Master list of loaded notes, with newly created notes inserted at the front. Notes is only
    /// ever rebuilt from it, by ApplyFilter.
    /// </summary>
    private readonly List<PortalNote> _all = new();

    public NotesPageViewModel(IPortalApi portal, AuthState auth, HybridDataService hybrid)
    {
        _portal = portal;
        _auth = auth;
        _hybrid = hybrid;
    }

    public override string NavKey => "notes";
    public override string Title => "Notes";

    public bool HasSelectedNote => SelectedNote is not null;
    public bool IsNotebookFilterActive => SelectedBookFilter?.Book is not null;
    public bool HasTags => Tags.Count > 0;
    public ObservableCollection<PortalNote> Notes { get; } = new();
    public ObservableCollection<PortalNoteBook> NoteBooks { get; } = new();
    public ObservableCollection<NoteBookOption> BookFilterOptions { get; } = new();
    public ObservableCollection<NoteBookOption> MoveBookOptions { get; } = new();
    public ObservableCollection<PortalNoteTag> Tags { get; } = new();

    /// <summary>Opens the revision-history dialog and returns the revision to restore (or null).</summary>
    public Func<NoteHistoryViewModel, Task<PortalNoteRevision?>>? ShowHistoryDialogAsync { get; set; }

    /// <summary>Two-button confirm (title, message, accept). Null = skip confirmation (tests).</summary>
    public Func<string, string, string, Task<bool>>? ConfirmAsync { get; set; }

    /// <summary>Single-line text prompt (title, message, initial). Null = skip (tests).</summary>
    public Func<string, string, string?, Task<string?>>? PromptTextAsync { get; set; }

    /// <summary>
    /// Falls back to 0 when the auth state has no user id. It is used as the creator id for new
    /// notebooks and for the owner check on notebook delete.
    /// </summary>
    private int CurrentUserId => _auth.UserId ?? 0;

    /// <summary>
    /// Token source shared by the open note's detail and tag loads. It is cancelled, disposed and
    /// replaced on every selection change.
    /// </summary>
    private CancellationTokenSource? _noteLoadCts;

    /// <summary>Guards the book selectors while we re-sync them with the open note.</summary>
    private bool _syncingNoteBook;
    /// <summary>
    /// Set while ApplyFilter refills Notes, so a SelectedNote change caused by the rebuild does not
    /// reset the editor or restart the loads.
    /// </summary>
    private bool _rebuildingList;
    /// <summary>
    /// Set while RebuildNoteBooks replaces the filter options, so the SelectedBookFilter handler
    /// does not refilter. RebuildNoteBooks decides for itself whether a refilter is needed.
    /// </summary>
    private bool _rebuildingBooks;

    [ObservableProperty]
    private bool _isLoading;

    /// <summary>
    /// Disables Save and Delete while a create, save or delete call is running.
    /// </summary>
    [ObservableProperty, NotifyCanExecuteChangedFor(nameof(SaveNoteCommand), nameof(DeleteNoteCommand))]
    private bool _isSaving;

    [ObservableProperty]
    private bool _isLoadingNote;

    [ObservableProperty]
    private bool _isLoadingTags;

    [ObservableProperty]
    private string _searchText = string.Empty;

    [ObservableProperty]
    private string? _errorMessage;

    [ObservableProperty]
    private string? _statusMessage;

    /// <summary>
    /// Count of the whole master list, not of the filtered or capped rows.
    /// </summary>
    [ObservableProperty]
    private int _totalCount;

    /// <summary>
    /// Loads the notebooks first, so the filter options exist before the note list is filtered,
    /// then loads the notes under a key built from the user and account ids. Cancellation is not
    /// caught and propagates to the caller; any other failure shows a message.
    /// </summary>
    public override async Task OnNavigatedToAsync(CancellationToken ct)
    {
        var user = _auth.User;
        if (user is null) return;

        IsLoading = true;
        ErrorMessage = null;
        try
        {
            await LoadNoteBooksAsync(ct);

            await _hybrid.LoadListAsync(
                $"notes:{user.IntUserID}:{user.PlatformAccountId}",
                async token => await _portal.GetMyNotesAsync(token),
                (list, _) =>
                {
                    // Remembers the open note's id, because the delivered list holds new objects;
                    // the same note is reselected by id, and otherwise the first visible note
                    // opens.
                    var priorId = SelectedNote?.NoteId;
                    _all.Clear();
                    _all.AddRange(list);
                    TotalCount = _all.Count;
                    ApplyFilter();
                    SelectedNote = Notes.FirstOrDefault(n => n.NoteId == priorId) ?? Notes.FirstOrDefault();
                    // Drops the loading flag as soon as a list has been applied, without waiting
                    // for the outer finally.
                    IsLoading = false;
                },
                ct);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            ErrorMessage = "Couldn't load notes.";
        }
        finally
        {
            IsLoading = false;
        }
    }

    /// <summary>
    /// Fetches the user's notebooks through the hybrid loader, keyed by user id, and rebuilds every
    /// notebook-dependent collection from the delivered list.
    /// </summary>
    private async Task LoadNoteBooksAsync(CancellationToken ct)
    {
        var user = _auth.User;
        if (user is null) return;

        await _hybrid.LoadListAsync(
            $"notebooks:{user.IntUserID}",
            async token => await _portal.GetNoteBooksAsync(user.IntUserID, token),
            (books, _) =>
            {
                RebuildNoteBooks(books);
            },
            ct);
    }

    /// <summary>
    /// Rebuilds the sorted notebook list and both option lists, then restores the previous filter
    /// by book id, since the option objects are new. Example: if the filter was on notebook X and X
    /// is gone from the new list, nothing matches, so the filter falls back to All notes and
    /// ApplyFilter reruns.
    /// </summary>
    private void RebuildNoteBooks(IReadOnlyList<PortalNoteBook> books)
    {
        var priorFilter = SelectedBookFilter;

        _rebuildingBooks = true;
        _syncingNoteBook = true;
        try
        {
            NoteBooks.Clear();
            foreach (var book in books.OrderBy(b => b.Name, StringComparer.OrdinalIgnoreCase))
                NoteBooks.Add(book);

            BookFilterOptions.Clear();
            // Index 0 must stay the All option, because the fallbacks here and in NewNote and
            // DeleteNotebook pick the first option to clear the filter.
            BookFilterOptions.Add(new NoteBookOption(Guid.Empty, "All notes", null, true));
            // Unfiled shares Guid.Empty with All and differs only by IsAll, so every match on
            // these options checks IsAll as well as BookId.
            BookFilterOptions.Add(new NoteBookOption(Guid.Empty, "Unfiled", null, false));
            foreach (var book in NoteBooks)
                BookFilterOptions.Add(new NoteBookOption(book.BookId, $"{book.DisplayName} ({book.Notes})", book, false));

            MoveBookOptions.Clear();
            // Move options leave out All notes, since a note can only be filed or unfiled.
            MoveBookOptions.Add(new NoteBookOption(Guid.Empty, "Unfiled", null, false));
            foreach (var book in NoteBooks)
                MoveBookOptions.Add(new NoteBookOption(book.BookId, book.DisplayName, book, false));

            // Takes the first non-All option with the prior id; for an empty id that is Unfiled,
            // because it comes before any notebook.
            SelectedBookFilter = priorFilter is not null && !priorFilter.IsAll
                ? BookFilterOptions.FirstOrDefault(o => !o.IsAll && o.BookId == priorFilter.BookId) ?? BookFilterOptions[0]
                : BookFilterOptions[0];
        }
        finally
        {
            _rebuildingBooks = false;
            _syncingNoteBook = false;
        }

        // Refilters only when the restored option differs in kind or id, because the guard kept
        // the handler from doing it. On a first build the prior filter is null and this step is
        // skipped.
        if (priorFilter is not null && (priorFilter.IsAll != SelectedBookFilter.IsAll || priorFilter.BookId != SelectedBookFilter.BookId))
            ApplyFilter();

        // Runs after the guards are cleared, so the note's book selector is pointed at the new
        // option objects under its own guard.
        SyncSelectedNoteBook();
    }

    /// <summary>
    /// Points the move selector at the open note's book without triggering a move. An empty or
    /// unknown book id resolves to Unfiled, the first move option.
    /// </summary>
    private void SyncSelectedNoteBook()
    {
        _syncingNoteBook = true;
        try
        {
            var bookId = SelectedNote?.BookId ?? Guid.Empty;
            SelectedNoteBook = SelectedNote is null
                ? null
                : MoveBookOptions.FirstOrDefault(o => o.BookId == bookId) ?? MoveBookOptions.FirstOrDefault();
        }
        finally
        {
            _syncingNoteBook = false;
        }
    }

    /// <summary>
    /// Replaces the visible tags and skips blank labels. HasTags is raised by hand because it is
    /// computed from Tags.Count and has no generated notification.
    /// </summary>
    private void SetTags(IEnumerable<PortalNoteTag>? tags)
    {
        Tags.Clear();
        if (tags is not null)
        {
            foreach (var tag in tags.Where(t => !string.IsNullOrWhiteSpace(t.Tag)))
                Tags.Add(tag);
        }
        OnPropertyChanged(nameof(HasTags));
    }

    /// <summary>Loads the full note body when the list row only has a preview.</summary>
    private async Task LoadNoteDetailAsync(PortalNote note, CancellationToken ct)
    {
        // Copies the fetched fields onto the same object that sits in Notes and the master list,
        // so the list row and the search see the full note too.
        IsLoadingNote = true;
        try
        {
            var full = await _portal.GetNoteAsync(note.NoteId, ct);
            // A cancelled token means another note was opened or the selection was cleared, so the
            // result is dropped.
            if (ct.IsCancellationRequested || full is null) return;
            // Also drops the result if the selection now holds a different object, even one with
            // the same id.
            if (!ReferenceEquals(SelectedNote, note)) return;

            note.Note = full.Note;
            note.Summary = full.Summary;
            note.FeatureUrl = full.FeatureUrl;
            note.IsPublic = full.IsPublic;
            note.PublicLink = full.PublicLink;
            note.LastUpdate = full.LastUpdate;
            note.LastUpdateUserName = full.LastUpdateUserName;
            // Resyncs the book selector only when the server's book differs from the local one.
            if (full.BookId != note.BookId)
            {
                note.BookId = full.BookId;
                SyncSelectedNoteBook();
            }
            SelectedNoteHtml = full.Note ?? string.Empty;
            // A blank server title keeps the title already in the editor.
            if (!string.IsNullOrWhiteSpace(full.Title))
                SelectedNoteTitle = full.Title;
        }
        catch (OperationCanceledException)
        {
        }
        catch
        {
            // A failure is reported only while this load is still current.
            if (!ct.IsCancellationRequested) ErrorMessage = "Couldn't load note.";
        }
        finally
        {
            // Leaves the flag alone when cancelled: either the newer load that replaced this one
            // owns it, or OnSelectedNoteChanged cleared it for an empty selection.
            if (!ct.IsCancellationRequested) IsLoadingNote = false;
        }
    }

    /// <summary>Tags are optional; failures keep the note open.</summary>
    private async Task LoadTagsAsync(PortalNote note, CancellationToken ct)
    {
        IsLoadingTags = true;
        try
        {
            var tags = await _portal.GetNoteTagsAsync(note.NoteId, ct);
            // Uses the same current-selection check as the detail load, so tags fetched for a note
            // that was since closed are dropped.
            if (ct.IsCancellationRequested || !ReferenceEquals(SelectedNote, note)) return;

            // Stores the tags on the note so ApplyFilter can search them and a later reselect
            // shows them at once through SetTags.
            note.Tags = tags.ToList();
            SetTags(tags);
        }
        catch (OperationCanceledException)
        {
        }
        finally
        {
            // Follows the same ownership rule for the flag as the detail load.
            if (!ct.IsCancellationRequested) IsLoadingTags = false;
        }
    }

    /// <summary>
    /// Rebuilds Notes from the master list. Example: search "plan" with the Unfiled filter keeps
    /// only notes with an empty book id whose title, preview text or a tag label contains "plan" in
    /// any case.
    /// </summary>
    private void ApplyFilter()
    {
        // Trimmed, so whitespace-only search text shows every note.
        var q = SearchText?.Trim();
        IEnumerable<PortalNote> f = _all;
        var bookFilter = SelectedBookFilter;
        // Unfiled filters on the empty book id; All skips this step.
        if (bookFilter is not null && !bookFilter.IsAll)
            f = f.Where(n => n.BookId == bookFilter.BookId);
        if (!string.IsNullOrEmpty(q))
        {
            f = f.Where(n =>
                (n.Title?.Contains(q, StringComparison.OrdinalIgnoreCase) ?? false) ||
                n.PreviewText.Contains(q, StringComparison.OrdinalIgnoreCase) ||
                (n.Tags?.Any(t => t.Tag?.Contains(q, StringComparison.OrdinalIgnoreCase) ?? false) ?? false));
        }
        // A note never updated (default LastUpdate) sorts by its creation date instead.
        f = f.OrderByDescending(n => n.LastUpdate == default ? n.CreateDate : n.LastUpdate);

        var prior = SelectedNote;
        _rebuildingList = true;
        try
        {
            Notes.Clear();
            // Capped at 500 rows, while TotalCount still reports the full master count.
            foreach (var n in f.Take(500)) Notes.Add(n);

            // Keep the open note selected even after a background list refresh; otherwise opening a note
            // can clear the editor.
            if (prior is not null && Notes.Contains(prior) && !ReferenceEquals(SelectedNote, prior))
                SelectedNote = prior;
        }
        finally
        {
            _rebuildingList = false;
        }

        // If SelectedNote became null during the rebuild while its handler was suppressed, the
        // handler runs here so the editor and the loads follow the empty selection.
        if (prior is not null && SelectedNote is null)
            OnSelectedNoteChanged(null);
    }

    /// <summary>
    /// Gate for every write. When offline it shows a message, clears the status and returns false,
    /// so the caller stops before any local change.
    /// </summary>
    private bool EnsureOnline()
    {
        if (NetworkStatus.IsOnline)
            return true;

        ErrorMessage = "You're offline. Reconnect to save changes — cached data is read-only.";
        StatusMessage = null;
        return false;
    }

    /// <summary>
    /// Refresh reruns the full navigation load.
    /// </summary>
    [RelayCommand]
    private async Task RefreshAsync(CancellationToken ct) => await OnNavigatedToAsync(ct);

    /// <summary>Creates a brand-new note, then switches to it.</summary>
    [RelayCommand]
    private async Task NewNoteAsync(CancellationToken ct)
    {
        if (_auth.User is null) return;
        if (!EnsureOnline()) return;

        // BookId is left at its empty default; the user can move the note to a notebook afterwards.
        var draft = new PortalNote
        {
            Title = "Untitled note",
            Note = string.Empty,
            CreatorId = _auth.UserId ?? 0,
            AccountId = _auth.PlatformAccountId ?? 0,
            CreateDate = TimeProvider.System.GetLocalNow(),
        };

        IsSaving = true;
        ErrorMessage = null;
        StatusMessage = "Creating…";

        try
        {
            var created = await _portal.AddNoteAsync(draft, ct);
            // A null result counts as a failure and makes no local change.
            if (created is null)
            {
                ErrorMessage = "Couldn't create note.";
                StatusMessage = null;
                return;
            }

            // The new note is unfiled, so drop any notebook filter before adding and selecting it.
            var filter = SelectedBookFilter;
            if (filter is not null && !filter.IsAll)
                SelectedBookFilter = BookFilterOptions.FirstOrDefault();

            // The new note goes to the front of the master list. Its CreateDate is now, so the
            // date sort normally places it first as well.
            _all.Insert(0, created);
            TotalCount = _all.Count;
            ApplyFilter();
            // Falls back to the returned object when the search text or the 500-row cap keeps it
            // out of Notes.
            SelectedNote = Notes.FirstOrDefault(n => n.NoteId == created.NoteId) ?? created;
            StatusMessage = "Created.";
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            ErrorMessage = "Couldn't create note.";
            StatusMessage = null;
        }
        finally
        {
            IsSaving = false;
        }
    }

    /// <summary>
    /// Changing the selection re-evaluates Save, Delete and AddTag. The change handler drives the
    /// editor fields and the background loads.
    /// </summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(HasSelectedNote)), NotifyCanExecuteChangedFor(nameof(SaveNoteCommand), nameof(DeleteNoteCommand), nameof(AddTagCommand))]
    private PortalNote? _selectedNote;

    /// <summary>
    /// Rich-text HTML of the open note — bound to the <c>RichTextEditor</c>. Shadows the note's
    /// <see cref="PortalNote.Note"/> field; <see cref="SaveNoteCommand"/> writes it back before sending.
    /// </summary>
    [ObservableProperty]
    private string _selectedNoteHtml = string.Empty;

    /// <summary>The open note's title for editing; synced to/from <see cref="PortalNote.Title"/>.</summary>
    [ObservableProperty]
    private string _selectedNoteTitle = string.Empty;

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(AddTagCommand))]
    private string _newTagText = string.Empty;

    private bool CanSaveNote() => SelectedNote is not null && !IsSaving;

    [RelayCommand(CanExecute = nameof(CanSaveNote))]
    private async Task SaveNoteAsync(CancellationToken ct)
    {
        var note = SelectedNote;
        if (note is null) return;
        if (!EnsureOnline()) return;

        // Writes the editor fields back onto the note object before sending. A blank title is
        // saved as "Untitled note".
        note.Title = string.IsNullOrWhiteSpace(SelectedNoteTitle) ? "Untitled note" : SelectedNoteTitle;
        note.Note = SelectedNoteHtml ?? string.Empty;      // the editor content is the source of truth
        // Stamped locally, so the list reorders right away.
        note.LastUpdate = TimeProvider.System.GetLocalNow();

        IsSaving = true;
        ErrorMessage = null;
        StatusMessage = "Saving…";
        try
        {
            var ok = await _portal.UpdateNoteAsync(note, ct);
            // The refilter runs even on a false result, because the note object already holds the
            // edits locally.
            StatusMessage = ok ? "Saved." : null;
            if (!ok) ErrorMessage = "Couldn't save note.";
            ApplyFilter();
            // Reselects by id after the rebuild; if the note no longer matches the search, the
            // note object itself stays selected.
            SelectedNote = Notes.FirstOrDefault(n => n.NoteId == note.NoteId) ?? note;
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            ErrorMessage = "Couldn't save note.";
            StatusMessage = null;
        }
        finally
        {
            IsSaving = false;
        }
    }

    private bool CanDeleteNote() => SelectedNote is not null && !IsSaving;

    [RelayCommand(CanExecute = nameof(CanDeleteNote))]
    private async Task DeleteNoteAsync(CancellationToken ct)
    {
        var note = SelectedNote;
        if (note is null) return;
        if (!EnsureOnline()) return;

        var label = string.IsNullOrWhiteSpace(note.Title) ? "this note" : $"“{note.Title}”";
        // Without a ConfirmAsync delegate the delete proceeds without asking.
        if (ConfirmAsync is not null &&
            !await ConfirmAsync("Delete note", $"Are you sure you want to delete {label}? This can't be undone.", "Delete"))
        {
            return;
        }

        IsSaving = true;
        ErrorMessage = null;
        StatusMessage = "Deleting…";
        try
        {
            var ok = await _portal.RemoveNoteAsync(note.NoteId, ct);
            if (!ok)
            {
                ErrorMessage = "Couldn't delete note.";
                StatusMessage = null;
                return;
            }
            _all.RemoveAll(n => n.NoteId == note.NoteId);
            TotalCount = _all.Count;
            // Clearing the selection first resets the editor and cancels pending loads before the
            // rebuild; the newest visible note then opens, or none if the list is empty.
            SelectedNote = null;
            ApplyFilter();
            SelectedNote = Notes.FirstOrDefault();
            StatusMessage = "Deleted.";

            // Refresh the notebook list counts.
            await LoadNoteBooksAsync(ct);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            ErrorMessage = "Couldn't delete note.";
            StatusMessage = null;
        }
        finally
        {
            IsSaving = false;
        }
    }

    private bool CanAddTag() => SelectedNote is not null && !string.IsNullOrWhiteSpace(NewTagText);

    [RelayCommand(CanExecute = nameof(CanAddTag))]
    private async Task AddTagAsync(CancellationToken ct)
    {
        var note = SelectedNote;
        var label = NewTagText?.Trim();
        if (note is null || string.IsNullOrEmpty(label)) return;
        if (!EnsureOnline()) return;
        // The duplicate check is case-insensitive against the tags shown. A duplicate only clears
        // the input and makes no call.
        if (Tags.Any(t => t.Tag?.Equals(label, StringComparison.OrdinalIgnoreCase) == true))
        {
            NewTagText = string.Empty; // already attached
            return;
        }

        ErrorMessage = null;
        // Only a null result is treated as failure. The tag list is then reloaded from the server
        // rather than built locally.
        var created = await FailedAsDefaultAsync(_portal.AddNoteTagAsync(note.NoteId, label, ct));
        if (created is null)
        {
            ErrorMessage = "Couldn't add tag.";
            return;
        }

        NewTagText = string.Empty;
        // Uses the command's token, so a later selection change does not cancel this reload;
        // LoadTagsAsync still drops the result if the selection moved.
        await LoadTagsAsync(note, ct);
    }

    [RelayCommand]
    private async Task RemoveTagAsync(PortalNoteTag? tag, CancellationToken ct)
    {
        var note = SelectedNote;
        if (note is null || tag is null) return;
        if (!EnsureOnline()) return;

        ErrorMessage = null;
        // A thrown call counts as false, the same as a refusal.
        var ok = await FailedAsDefaultAsync(_portal.RemoveNoteTagAsync(tag.TagId, ct));
        if (!ok)
        {
            ErrorMessage = "Couldn't remove tag.";
            return;
        }
        await LoadTagsAsync(note, ct);
    }

    // ---- notebooks ----

    /// <summary>Filter selector for the note list.</summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(IsNotebookFilterActive)), NotifyCanExecuteChangedFor(nameof(RenameNotebookCommand), nameof(DeleteNotebookCommand))]
    private NoteBookOption? _selectedBookFilter;

    /// <summary>The open note's book selector (two-way; changing it moves the note to that notebook).</summary>
    [ObservableProperty]
    private NoteBookOption? _selectedNoteBook;

    /// <summary>
    /// Sends one assign request. Example: moving a note from book A to Unfiled sends BookId A with
    /// Assign false, while moving it to book B sends BookId B with Assign true. On any failure the
    /// selector snaps back to the note's unchanged book.
    /// </summary>
    private async Task MoveNoteAsync(PortalNote note, NoteBookOption target)
    {
        if (!EnsureOnline())
            SyncSelectedNoteBook();
        else
        {
            var oldBook = note.BookId;
            var req = target.BookId == Guid.Empty
                ? new NoteBookAssignRequest { BookId = oldBook, NoteIds = new List<Guid> { note.NoteId }, Assign = false }
                : new NoteBookAssignRequest { BookId = target.BookId, NoteIds = new List<Guid> { note.NoteId }, Assign = true };

            ErrorMessage = null;
            StatusMessage = "Moving…";
            try
            {
                // Runs with CancellationToken.None, and so does the notebook reload below, because
                // it is started without awaiting from the selector handler.
                var ok = await _portal.AssignNotesToBookAsync(req, CancellationToken.None);
                if (!ok)
                {
                    ErrorMessage = "Couldn't move note.";
                    StatusMessage = null;
                    SyncSelectedNoteBook();
                    return;
                }
                // The local book id changes only after the server accepts the move.
                note.BookId = target.BookId;
                StatusMessage = target.BookId == Guid.Empty ? "Moved to Unfiled." : $"Moved to {target.Label}.";

                // Refresh counts and drop the note from the current list if we're filtered away from it.
                await LoadNoteBooksAsync(CancellationToken.None);
                ApplyFilter();
            }
            catch (Exception ex) when (ex is not OperationCanceledException)
            {
                ErrorMessage = "Couldn't move note.";
                StatusMessage = null;
                SyncSelectedNoteBook();
            }
        }
    }

    [RelayCommand]
    private async Task NewNotebookAsync(CancellationToken ct)
    {
        // Needs a prompt delegate; without one the command does nothing.
        if (_auth.User is null || PromptTextAsync is null) return;
        if (!EnsureOnline()) return;

        var name = await PromptTextAsync("New notebook", "Notebook name:", null);
        if (string.IsNullOrWhiteSpace(name)) return;

        ErrorMessage = null;
        var book = await FailedAsDefaultAsync(_portal.AddNoteBookAsync(new PortalNoteBook
        {
            Name = name,
            Description = string.Empty,
            CreatorId = CurrentUserId,
            AccountId = _auth.PlatformAccountId ?? 0,
            CreateDate = TimeProvider.System.GetLocalNow(),
        }, ct));
        if (book is null)
        {
            ErrorMessage = "Couldn't create notebook.";
            return;
        }
        StatusMessage = $"Created notebook {book.DisplayName}.";

        // Reloading rebuilds MoveBookOptions, so the new notebook can be found there below.
        await LoadNoteBooksAsync(ct);

        // Optionally file the open note into the notebook just created.
        var note = SelectedNote;
        // Offers the move only when a note is open, the new book has a non-empty id and a confirm
        // delegate exists.
        if (note is not null && book.BookId != Guid.Empty && ConfirmAsync is not null &&
            await ConfirmAsync("Move note?", $"Move the open note into {book.DisplayName}?", "Move"))
        {
            // If the reloaded list does not contain the new notebook, the move is skipped.
            var target = MoveBookOptions.FirstOrDefault(o => o.BookId == book.BookId);
            if (target is not null)
                await MoveNoteAsync(note, target);
            // Resyncs so the selector shows the note's actual book whether or not the move ran.
            SyncSelectedNoteBook();
        }
    }

    /// <summary>
    /// Rename and delete act on the notebook chosen in the filter, so both are disabled for All
    /// notes and Unfiled.
    /// </summary>
    private bool CanEditNotebook() => SelectedBookFilter?.Book is not null;

    [RelayCommand(CanExecute = nameof(CanEditNotebook))]
    private async Task RenameNotebookAsync(CancellationToken ct)
    {
        var book = SelectedBookFilter?.Book;
        if (book is null || PromptTextAsync is null) return;
        if (!EnsureOnline()) return;

        var name = await PromptTextAsync("Rename notebook", "Notebook name:", book.Name);
        // A cancelled prompt (null), blank input or an unchanged name ends without a call.
        if (string.IsNullOrWhiteSpace(name) || name == book.Name) return;

        var previous = book.Name;
        // The new name is set on the shared notebook object before the call and restored if the
        // call fails or throws.
        book.Name = name;
        ErrorMessage = null;
        if (await FailedAsDefaultAsync(_portal.UpdateNoteBookAsync(book, ct)) is null)
        {
            book.Name = previous;
            ErrorMessage = "Couldn't rename notebook.";
            return;
        }
        StatusMessage = $"Renamed to {name}.";
        await LoadNoteBooksAsync(ct);
    }

    [RelayCommand(CanExecute = nameof(CanEditNotebook))]
    private async Task DeleteNotebookAsync(CancellationToken ct)
    {
        var book = SelectedBookFilter?.Book;
        if (book is null) return;
        if (!EnsureOnline()) return;

        // Only the owner may delete a notebook.
        if (book.CreatorId != CurrentUserId)
        {
            ErrorMessage = "Only the person who created this notebook can delete it.";
            return;
        }

        if (ConfirmAsync is not null &&
            !await ConfirmAsync("Delete notebook", $"Delete {book.DisplayName}? Its notes are kept and become unfiled.", "Delete"))
        {
            return;
        }

        ErrorMessage = null;
        // A thrown call counts as false.
        if (!await FailedAsDefaultAsync(_portal.RemoveNoteBookAsync(book.BookId, ct)))
        {
            ErrorMessage = "Notebook could not be deleted.";
            return;
        }

        // Deleting a notebook unfiles its notes.
        foreach (var note in _all.Where(n => n.BookId == book.BookId))
            note.BookId = Guid.Empty;

        // Resets the filter to All, which refilters through the handler. RebuildNoteBooks then
        // keeps All, and the final ApplyFilter shows the newly unfiled notes.
        SelectedBookFilter = BookFilterOptions.FirstOrDefault();
        StatusMessage = $"Deleted notebook {book.DisplayName}.";
        await LoadNoteBooksAsync(ct);
        ApplyFilter();
    }

    /// <summary>History dialog — restore replaces the editor content and saves it like any edit.</summary>
    [RelayCommand]
    private async Task OpenHistoryAsync()
    {
        var note = SelectedNote;
        var show = ShowHistoryDialogAsync;
        if (note is null || show is null) return;

        var history = new NoteHistoryViewModel(_portal, note.NoteId);
        var revision = await show(history);
        if (revision is null) return;

        // A restore goes through the editor properties, so SaveNoteAsync writes it back like a
        // manual edit, with its own online check and no cancellation.
        SelectedNoteTitle = revision.Title ?? string.Empty;
        SelectedNoteHtml = revision.Note ?? string.Empty;
        // Summary has no editor property, so it is set on the note directly.
        note.Summary = revision.Summary;
        await SaveNoteAsync(CancellationToken.None);
    }

    /// <summary>A call that throws (no connection) counts as a failed one: null or false, as a refusal reads.</summary>
    private static async Task<T?> FailedAsDefaultAsync<T>(Task<T> call)
    {
        // Cancellation still propagates. Any other exception becomes default(T): null for
        // reference types, false for bool.
        try { return await call; }
        catch (Exception ex) when (ex is not OperationCanceledException) { return default; }
    }

    /// <summary>
    /// Every change of the search text refilters the master list.
    /// </summary>
    partial void OnSearchTextChanged(string value) => ApplyFilter();

    partial void OnSelectedNoteChanged(PortalNote? value)
    {
        // Suppressed during ApplyFilter rebuilds, which restore or report the selection
        // themselves.
        if (_rebuildingList)
            return;

        // Shows the note's locally held fields at once, before the background loads finish.
        SelectedNoteHtml = value?.Note ?? string.Empty;
        SelectedNoteTitle = value?.Title ?? string.Empty;
        StatusMessage = null;
        NewTagText = string.Empty;
        SetTags(value?.Tags);
        SyncSelectedNoteBook();

        _noteLoadCts?.Cancel();
        _noteLoadCts?.Dispose();
        _noteLoadCts = null;

        // With no note open, no newer load will clear the cancelled loads' flags.
        if (value is null) { IsLoadingNote = IsLoadingTags = false; return; }

        // Both loads share one token and run without being awaited. Each checks the token and the
        // current selection before writing, so only the latest selection's results land.
        var cts = new CancellationTokenSource();
        _noteLoadCts = cts;
        _ = LoadNoteDetailAsync(value, cts.Token);
        _ = LoadTagsAsync(value, cts.Token);
    }

    partial void OnSelectedBookFilterChanged(NoteBookOption? value)
    {
        // Null can arrive while the option lists are cleared; ignoring it keeps the current rows.
        if (_rebuildingBooks || value is null)
            return;

        ApplyFilter();
    }

    partial void OnSelectedNoteBookChanged(NoteBookOption? value)
    {
        // Programmatic syncs set _syncingNoteBook, so only user changes get past this check.
        if (_syncingNoteBook || value is null)
            return;

        var note = SelectedNote;
        // Picking the note's current book does nothing; any other choice starts a move without
        // awaiting it.
        if (note is null || note.BookId == value.BookId)
            return;

        _ = MoveNoteAsync(note, value);
    }
}
