/*
 * Edits one Portal task or ticket. Load fills the fields from a list row at once, then a
 * background load replaces the assignees with the stored task's and fills the comments,
 * attachments and the staff and clients that can be picked. Field edits stay local until Save,
 * which sends a JSON copy of the loaded task carrying the edited values. Comments, assignees and
 * files each go to the Portal at once through RunAsync, which shares IsBusy and ErrorMessage with
 * Save and Delete. The window sets the dialog and picker hooks, and Detach drops them along with
 * the event handlers.
 */
using System.Collections.ObjectModel;
using System.Text.Json;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using RenraTor.Desktop.Api;
using RenraTor.Desktop.Auth;
using RenraTor.Desktop.Models.Portal;

namespace RenraTor.Desktop.ViewModels;

// The task editor behind EditTaskWindow: the task's fields (saved with UpdateTaskAsync), its
// comments, staff and client assignees and attached files (each changed on the portal at once),
// and delete after a confirmation. Saved closes the window with the updated task, Deleted and
// Cancelled close it with none.
public sealed partial class EditTaskViewModel : ViewModelBase
{
    private readonly IPortalApi _portal;
    private readonly AuthState _auth;
    /// <summary>
    /// Starts as an empty task so commands reached before Load don't meet null. Only Load replaces
    /// it, and it supplies the ids and the fields the editor doesn't show.
    /// </summary>
    private PortalTask _source = new();
    /// <summary>
    /// A fresh source for each Load; the next Load or Detach cancels it, ending the earlier detail
    /// load's requests.
    /// </summary>
    private CancellationTokenSource? _loadCts;

    public EditTaskViewModel(IPortalApi portal, AuthState auth)
    {
        _portal = portal;
        _auth = auth;
    }

    // Hooks the window sets: the confirm dialog, the open-file picker (a local path, null when
    // cancelled) and the save-file picker (a stream the caller disposes, null when cancelled).
    public Func<string, string, Task<bool>>? ConfirmAsync { get; set; }
    public Func<CancellationToken, Task<string?>>? PickUploadFileAsync { get; set; }
    public Func<string, CancellationToken, Task<Stream?>>? PickSaveStreamAsync { get; set; }

    public event EventHandler<PortalTask>? Saved;
    public event EventHandler? Deleted;
    public event EventHandler? Cancelled;

    [ObservableProperty] private string _windowTitle = "Edit task";
    [ObservableProperty] private bool _isTicket;
    [ObservableProperty] private string _projectName = string.Empty;

    /// <summary>
    /// Save re-evaluates CanSave as the title changes, so a blank title disables it.
    /// </summary>
    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(SaveCommand))]
    private string _taskTitle = string.Empty;

    [ObservableProperty] private string _description = string.Empty;
    [ObservableProperty] private string _selectedStatus = "new";
    [ObservableProperty] private string _selectedPriority = "low";
    [ObservableProperty] private string _estimatedTime = string.Empty;
    [ObservableProperty] private DateTimeOffset _start;
    [ObservableProperty] private DateTimeOffset _end;

    /// <summary>
    /// Controls bound to IsNotBusy and the Save button follow every operation that sets the flag,
    /// RunAsync included.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsNotBusy))]
    [NotifyCanExecuteChangedFor(nameof(SaveCommand))]
    private bool _isBusy;

    [ObservableProperty] private string? _errorMessage;

    [ObservableProperty] private string _newCommentText = string.Empty;

    /// <summary>The comment the composer is editing; null while it writes a new one.</summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsEditingComment))]
    private PortalComment? _editingComment;

    [ObservableProperty] private PortalAccountUser? _selectedStaffToAdd;
    [ObservableProperty] private PortalClient? _selectedClientToAdd;

    public bool IsNotBusy => !IsBusy;
    public bool IsEditingComment => EditingComment is not null;

    /// <summary>
    /// These strings are the exact values written to the task's Status on save.
    /// </summary>
    public IReadOnlyList<string> StatusOptions { get; } =
    [
        "backlog", "new", "inprogress", "pendingreview", "testing",
        "waitingcustomer", "waitingteammember", "inreview", "onhold", "cancelled", "completed",
    ];

    public IReadOnlyList<string> PriorityOptions { get; } = ["low", "moderate", "important", "urgent", "critical"];

    public ObservableCollection<PortalComment> Comments { get; } = new();
    public ObservableCollection<PortalAssignee> StaffAssignees { get; } = new();
    public ObservableCollection<PortalAssignee> ClientAssignees { get; } = new();
    public ObservableCollection<PortalGroupFile> Attachments { get; } = new();

    /// <summary>Staff who can be assigned: the account's users.</summary>
    public ObservableCollection<PortalAccountUser> AccountUsers { get; } = new();

    /// <summary>Clients who can be assigned: those of the task's company.</summary>
    public ObservableCollection<PortalClient> Clients { get; } = new();

    /// <summary>Shows <paramref name="source"/> and starts loading its comments, people and files.</summary>
    public void Load(PortalTask source, bool isTicket)
    {
        _source = source;
        IsTicket = isTicket;
        WindowTitle = isTicket ? "Edit ticket" : "Edit task";
        // A ticket shows its company, a task its group, in the same header field.
        ProjectName = isTicket ? source.CompanyName ?? string.Empty : source.GroupName ?? string.Empty;
        TaskTitle = source.Task ?? string.Empty;
        Description = source.Description ?? string.Empty;
        // A row without a status or priority opens as "new" and "low", and saving writes those
        // values back.
        SelectedStatus = source.Status ?? "new";
        SelectedPriority = source.Priority ?? "low";
        EstimatedTime = source.EstimatedTime ?? string.Empty;
        Start = source.Start;
        End = source.End;
        ErrorMessage = null;

        // The row's assignees show at once; LoadDetailsAsync replaces them with the stored task's
        // when it returns.
        StaffAssignees.Clear();
        foreach (var a in source.StaffAssignees ?? []) StaffAssignees.Add(a);
        ClientAssignees.Clear();
        foreach (var a in source.ClientAssignees ?? []) ClientAssignees.Add(a);

        _loadCts?.Cancel();
        _loadCts = new CancellationTokenSource();
        // The load is not awaited. It catches its own exceptions, so the discarded task never
        // faults unobserved.
        _ = LoadDetailsAsync(_loadCts.Token);
    }

    /// <summary>Stops pending loads and lets go of the window's hooks and handlers.</summary>
    public void Detach()
    {
        // Cancelling here stops a pending detail load from filling collections after the window is
        // gone.
        _loadCts?.Cancel();
        ConfirmAsync = null;
        PickUploadFileAsync = null;
        PickSaveStreamAsync = null;
        Saved = null;
        Deleted = null;
        Cancelled = null;
    }

    private async Task LoadDetailsAsync(CancellationToken ct)
    {
        // The id is captured once, so a later Load can't change which task these requests ask
        // about.
        var taskId = _source.TaskId;
        try
        {
            // All five requests start before any await, so they run side by side; their results
            // are applied in the order below. A company id of 0 or less skips clients, and Clients
            // stays empty.
            var taskTask = _portal.GetTaskAsync(taskId, ct);
            var commentsTask = _portal.GetTaskCommentsAsync(taskId, ct);
            var filesTask = _portal.GetTaskFilesAsync(taskId, ct);
            var usersTask = _portal.GetAccountUsersAsync(_source.PlatformAccountId, ct);
            var clientsTask = _source.CompanyId > 0 ? _portal.GetClientsByCompanyAsync(_source.CompanyId, ct) : null;

            // The stored task carries the assignees as they are now, which a list row may not.
            var fresh = await taskTask.ConfigureAwait(true);
            if (fresh is not null)
            {
                StaffAssignees.Clear();
                foreach (var a in fresh.StaffAssignees ?? []) StaffAssignees.Add(a);
                ClientAssignees.Clear();
                foreach (var a in fresh.ClientAssignees ?? []) ClientAssignees.Add(a);
            }

            // With nobody signed in, me is null, so no comment is marked as the user's own.
            var me = _auth.User?.IntUserID;
            Comments.Clear();
            // Comments are listed oldest first.
            foreach (var c in (await commentsTask.ConfigureAwait(true)).OrderBy(c => c.CommentDate))
            {
                c.IsMine = c.UserId == me;
                Comments.Add(c);
            }

            Attachments.Clear();
            foreach (var f in await filesTask.ConfigureAwait(true)) Attachments.Add(f);

            AccountUsers.Clear();
            foreach (var u in (await usersTask.ConfigureAwait(true)).OrderBy(u => u.LastName).ThenBy(u => u.FirstName))
                AccountUsers.Add(u);

            Clients.Clear();
            if (clientsTask is not null)
            {
                // Only active clients can be assigned, listed by last name and then first name.
                foreach (var c in (await clientsTask.ConfigureAwait(true)).Where(c => c.IsActive).OrderBy(c => c.LastName).ThenBy(c => c.FirstName))
                    Clients.Add(c);
            }
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception)
        {
            // The first failed request ends the load. Collections filled before it keep the new
            // data, the one being refilled stays cleared, and those not reached keep their earlier
            // contents.
            ErrorMessage = "Couldn't load all of the task's details.";
        }
    }

    private bool CanSave() => !IsBusy && !string.IsNullOrWhiteSpace(TaskTitle);

    [RelayCommand(CanExecute = nameof(CanSave))]
    private async Task SaveAsync(CancellationToken ct)
    {
        // A copy of the task as loaded, so fields this editor doesn't show travel back unchanged.
        var task = JsonSerializer.Deserialize<PortalTask>(JsonSerializer.Serialize(_source, PortalApiClient.JsonOptions), PortalApiClient.JsonOptions)!;
        task.Task = TaskTitle.Trim();
        task.Description = Description ?? string.Empty;
        task.Status = SelectedStatus;
        task.Priority = SelectedPriority;
        task.EstimatedTime = EstimatedTime;
        task.Start = Start;
        task.End = End;
        // ToList takes snapshots, so later edits to the assignee collections don't change the task
        // being sent.
        task.StaffAssignees = StaffAssignees.ToList();
        task.ClientAssignees = ClientAssignees.ToList();

        IsBusy = true;
        ErrorMessage = null;
        try
        {
            var updated = await _portal.UpdateTaskAsync(task, ct).ConfigureAwait(true);
            // A null task or one with an id of 0 or less counts as refused, and the window stays
            // open with the message.
            if (updated is null || updated.TaskId <= 0)
            {
                ErrorMessage = "Couldn't save the task — the server rejected the change.";
                return;
            }
            // Saved carries the task the Portal returned, not the local copy, so the caller gets
            // the stored values.
            Saved?.Invoke(this, updated);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            // Any failure other than cancellation gets this fixed connection message instead of
            // the exception text.
            ErrorMessage = "Couldn't save the task. Check your connection and try again.";
        }
        finally
        {
            IsBusy = false;
        }
    }

    [RelayCommand]
    private async Task DeleteAsync(CancellationToken ct)
    {
        var what = IsTicket ? "ticket" : "task";
        // Without a confirm hook the delete does not happen, and a declined confirmation likewise
        // returns.
        if (ConfirmAsync is null || !await ConfirmAsync($"Delete {what}", $"Delete “{TaskTitle}”? This can't be undone.").ConfigureAwait(true))
            return;

        await RunAsync(async () =>
        {
            if (await _portal.DeleteTaskAsync(_source.TaskId, ct).ConfigureAwait(true))
                Deleted?.Invoke(this, EventArgs.Empty);
            else
                ErrorMessage = $"Couldn't delete the {what}.";
        }, $"Couldn't delete the {what}.").ConfigureAwait(true);
    }

    [RelayCommand]
    private void Cancel() => Cancelled?.Invoke(this, EventArgs.Empty);

    // ── Comments ─────────────────────────────────────────────────────────────

    [RelayCommand]
    private Task PostCommentAsync(CancellationToken ct)
    {
        var text = NewCommentText?.Trim();
        var user = _auth.User;
        // Blank text or no signed-in user makes Post do nothing, with no message.
        if (string.IsNullOrEmpty(text) || user is null) return Task.CompletedTask;

        return RunAsync(async () =>
        {
            // In edit mode the comment keeps its id, task, author and date, and only its text is
            // replaced.
            if (EditingComment is { } editing)
            {
                var changed = await _portal.UpdateTaskCommentAsync(new PortalComment
                {
                    CommentId = editing.CommentId,
                    TaskId = editing.TaskId,
                    UserId = editing.UserId,
                    Creator = editing.Creator,
                    CommentDate = editing.CommentDate,
                    Comment = text,
                }, ct).ConfigureAwait(true);
                changed.IsMine = true;
                var index = Comments.IndexOf(editing);
                // The returned comment replaces the old one at the same index so the order holds.
                // If the old one is no longer listed, the change isn't shown.
                if (index >= 0) Comments[index] = changed;
                EditingComment = null;
            }
            else
            {
                // Trimming the joined name leaves no stray space when the first or last name is
                // empty.
                var added = await _portal.AddTaskCommentAsync(new PortalComment
                {
                    TaskId = _source.TaskId,
                    UserId = user.IntUserID,
                    Creator = $"{user.StrFirstName} {user.StrLastName}".Trim(),
                    CommentDate = DateTimeOffset.Now,
                    Comment = text,
                }, ct).ConfigureAwait(true);
                added.IsMine = true;
                Comments.Add(added);
            }
            // The composer is cleared only after success; on failure RunAsync skips this, so the
            // text stays for another try.
            NewCommentText = string.Empty;
        }, "Couldn't save the comment.");
    }

    /// <summary>Puts one of your comments into the composer; Post then saves the change.</summary>
    [RelayCommand]
    private void EditComment(PortalComment? comment)
    {
        if (comment is null) return;
        EditingComment = comment;
        NewCommentText = comment.CommentText;
    }

    [RelayCommand]
    private void CancelCommentEdit()
    {
        EditingComment = null;
        NewCommentText = string.Empty;
    }

    [RelayCommand]
    private Task DeleteCommentAsync(PortalComment? comment) =>
        comment is null ? Task.CompletedTask : RunAsync(async () =>
        {
            // This call takes no cancellation token, so the delete can't be cancelled once it
            // starts.
            if (!await _portal.RemoveTaskCommentAsync(comment.CommentId).ConfigureAwait(true))
            {
                ErrorMessage = "Couldn't delete the comment.";
                return;
            }
            Comments.Remove(comment);
            // Deleting the comment that is open in the composer also leaves edit mode and clears
            // the text.
            if (ReferenceEquals(EditingComment, comment)) CancelCommentEdit();
        }, "Couldn't delete the comment.");

    // ── Assignees ────────────────────────────────────────────────────────────

    [RelayCommand]
    private Task AddStaffAssigneeAsync(CancellationToken ct) =>
        SelectedStaffToAdd is not { } user ? Task.CompletedTask : RunAsync(async () =>
        {
            // The Portal's returned assignee row is added. The selection clears only after
            // success, so a failed add can be retried.
            StaffAssignees.Add(await _portal.AddTaskStaffAssigneeAsync(_source.TaskId, user.UserId, ct).ConfigureAwait(true));
            SelectedStaffToAdd = null;
        }, "Couldn't assign the team member.");

    [RelayCommand]
    private Task AddClientAssigneeAsync(CancellationToken ct) =>
        SelectedClientToAdd is not { } client ? Task.CompletedTask : RunAsync(async () =>
        {
            // The Portal's returned assignee row is added, and the pick clears only after it
            // succeeds.
            ClientAssignees.Add(await _portal.AddTaskClientAssigneeAsync(_source.TaskId, client.ClientId, ct).ConfigureAwait(true));
            SelectedClientToAdd = null;
        }, "Couldn't assign the client.");

    [RelayCommand]
    private Task RemoveStaffAssigneeAsync(PortalAssignee? assignee) => RemoveAssigneeAsync(assignee, StaffAssignees);

    [RelayCommand]
    private Task RemoveClientAssigneeAsync(PortalAssignee? assignee) => RemoveAssigneeAsync(assignee, ClientAssignees);

    /// <summary>
    /// The same removal serves both lists. The Portal identifies the row by its assignee id, and
    /// the item leaves the given list only when the Portal confirms.
    /// </summary>
    private Task RemoveAssigneeAsync(PortalAssignee? assignee, ObservableCollection<PortalAssignee> list) =>
        assignee is null ? Task.CompletedTask : RunAsync(async () =>
        {
            if (await _portal.RemoveTaskAssigneeAsync(assignee.AssigneeId).ConfigureAwait(true))
                list.Remove(assignee);
            else
                ErrorMessage = "Couldn't remove the assignee.";
        }, "Couldn't remove the assignee.");

    // ── Files ────────────────────────────────────────────────────────────────

    [RelayCommand]
    private async Task AttachFileAsync(CancellationToken ct)
    {
        var user = _auth.User;
        // Without a picker hook or a signed-in user, Attach does nothing.
        if (PickUploadFileAsync is null || user is null) return;
        var path = await PickUploadFileAsync(ct).ConfigureAwait(true);
        if (string.IsNullOrEmpty(path)) return;

        await RunAsync(async () =>
        {
            // The upload is tied to both the task's group and the task itself.
            var file = await _portal.UploadTaskFileAsync(_source.GroupId, _source.TaskId, user.IntUserID, path, ct).ConfigureAwait(true);
            Attachments.Add(file);
            // The notification goes out after the file is listed. If it fails, the file stays
            // listed and uploaded, but the attach message is still shown.
            await _portal.NotifyTaskFileUploadAsync(new FileUploadNotification
            {
                TaskId = _source.TaskId,
                FileId = file.FileId,
                FileName = file.FileName,
                UserId = user.IntUserID,
            }, ct).ConfigureAwait(true);
        }, "Couldn't attach the file.").ConfigureAwait(true);
    }

    [RelayCommand]
    private async Task DownloadAttachmentAsync(PortalGroupFile? file)
    {
        if (file is null || PickSaveStreamAsync is null) return;
        // The file name is offered to the save picker, and CancellationToken.None means the pick
        // itself can't be cancelled from here.
        var stream = await PickSaveStreamAsync(file.FileName, CancellationToken.None).ConfigureAwait(true);
        if (stream is null) return;

        await RunAsync(async () =>
        {
            // The picked stream is disposed whether the download succeeds, returns false or
            // throws.
            await using (stream)
            {
                if (!await _portal.DownloadGroupFileAsync(file.FileId, file.FileName, stream).ConfigureAwait(true))
                    ErrorMessage = "Couldn't download the file.";
            }
        }, "Couldn't download the file.").ConfigureAwait(true);
    }

    [RelayCommand]
    private Task DeleteAttachmentAsync(PortalGroupFile? file) =>
        file is null ? Task.CompletedTask : RunAsync(async () =>
        {
            // The file leaves the list only when the Portal confirms the delete.
            if (await _portal.DeleteGroupFileAsync(file.FileId).ConfigureAwait(true))
                Attachments.Remove(file);
            else
                ErrorMessage = "Couldn't delete the file.";
        }, "Couldn't delete the file.");

    /// <summary>Runs one portal change with the busy flag on; a failure leaves <paramref name="failure"/> as the message.</summary>
    private async Task RunAsync(Func<Task> action, string failure)
    {
        IsBusy = true;
        // Clearing the message first means an earlier failure disappears when a new change starts.
        ErrorMessage = null;
        try
        {
            await action().ConfigureAwait(true);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            // The caller's fixed message replaces the exception text; cancellation is not caught
            // and reaches the command.
            ErrorMessage = failure;
        }
        finally
        {
            IsBusy = false;
        }
    }
}
