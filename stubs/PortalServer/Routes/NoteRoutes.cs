// Stand-in for the RenraTor Portal WebAPI: notes, their tags and revisions, and notebooks.
//
//   GET    /api/portal/notes/{bookId}/list        the caller's notes (the empty GUID: all of them), each with its tags
//   GET    /api/portal/note/{noteId}              one note
//   POST   /api/portal/note/add                   PortalNote -> the stored note (new note_id)
//   POST   /api/portal/note/update                PortalNote -> {}; the replaced version is kept as a revision
//   DELETE /api/portal/note/{noteId}              -> {}
//   GET    /api/portal/note/{noteId}/revisions    the note's earlier versions
//   GET    /api/portal/note/{noteId}/tags         the note's tags
//   POST   /api/portal/noteTag/add?noteId=&tag=   -> the new tag
//   DELETE /api/portal/noteTag/{tagId}            -> {}
//   GET    /api/portal/noteBooks/list?userId=     the account's notebooks, "notes" = how many of the user's notes each holds
//   POST   /api/portal/noteBook/add | /update     PortalNoteBook -> the stored notebook
//   DELETE /api/portal/noteBook/{bookId}          -> {} (its creator only; its notes become unfiled)
//   POST   /api/portal/noteBooks/assign           {"book_id","assign","note_ids"} -> {}; unassigning the empty GUID unfiles
//
// Rows are keyed by GUID fields (note_id, tag_id, book_id, revision_id); the store's numeric "id" is internal.

using System.Text.Json.Nodes;

namespace PortalServer.Routes;

public sealed class NoteRoutes : IPortalRoutes
{
    public void Map(RouteGroupBuilder api)
    {
        api.MapGet("/notes/{bookId:guid}/list", (Guid bookId, HttpContext ctx, PortalStore store) =>
        {
            var userId = ctx.CurrentUser().UserId;
            var notes = store["notes"].Where(n => Json.ValueEquals(n["creator_id"], userId)
                                                  && (bookId == Guid.Empty || Json.ValueEquals(n["book_id"], bookId)));
            return new JsonArray(notes.Select(n => (JsonNode)NoteOut(store, n)).ToArray());
        });

        api.MapGet("/note/{noteId:guid}", (Guid noteId, PortalStore store) =>
            store["notes"].FindBy("note_id", noteId) is { } note ? Results.Json(NoteOut(store, note)) : ApiResults.NotFound());

        api.MapPost("/note/add", (JsonObject body, HttpContext ctx, PortalStore store) =>
        {
            var user = ctx.CurrentUser();
            var now = DateTimeOffset.Now;
            body.Remove("tags");
            body["note_id"] = Guid.NewGuid().ToString();
            body["book_id"] = body.GetString("book_id") ?? Guid.Empty.ToString();
            body["account_id"] = user.AccountId;
            body["creator_id"] = user.UserId;
            body["creator"] = UserName(store, user.UserId);
            body["last_update_user_id"] = user.UserId;
            body["last_update_user_name"] = UserName(store, user.UserId);
            body["create_date"] = now;
            body["last_update"] = now;
            return NoteOut(store, store["notes"].Add(body));
        });

        api.MapPost("/note/update", (JsonObject body, HttpContext ctx, PortalStore store) =>
        {
            var user = ctx.CurrentUser();
            if (store["notes"].FindBy("note_id", body.GetString("note_id")) is not { } note)
                return ApiResults.NotFound("Note not found.");

            store["noteRevisions"].Add(new JsonObject
            {
                ["revision_id"] = Guid.NewGuid().ToString(),
                ["note_id"] = note.GetString("note_id"),
                ["title"] = note.GetString("title"),
                ["note"] = note.GetString("note"),
                ["summary"] = note.GetString("summary"),
                ["modified_by_user_id"] = note.GetInt("last_update_user_id") ?? note.GetInt("creator_id"),
                ["modified_by_user_name"] = note.GetString("last_update_user_name") ?? note.GetString("creator"),
                ["revision_date"] = note["last_update"]?.DeepClone() ?? note["create_date"]?.DeepClone(),
            });

            store["notes"].Update(note.GetLong("id")!.Value, row =>
            {
                row["title"] = body.GetString("title");
                row["note"] = body.GetString("note");
                row["summary"] = body.GetString("summary");
                row["last_update_user_id"] = user.UserId;
                row["last_update_user_name"] = UserName(store, user.UserId);
                row["last_update"] = DateTimeOffset.Now;
            });
            return ApiResults.EmptyObject();
        });

        api.MapDelete("/note/{noteId:guid}", (Guid noteId, PortalStore store) =>
        {
            if (store["notes"].RemoveWhere(n => Json.ValueEquals(n["note_id"], noteId)) == 0)
                return ApiResults.NotFound("Note not found.");
            store["noteTags"].RemoveWhere(t => Json.ValueEquals(t["note_id"], noteId));
            store["noteRevisions"].RemoveWhere(r => Json.ValueEquals(r["note_id"], noteId));
            return ApiResults.EmptyObject();
        });

        api.MapGet("/note/{noteId:guid}/revisions", (Guid noteId, PortalStore store) =>
            Rows(store["noteRevisions"].FindAll("note_id", noteId)));

        api.MapGet("/note/{noteId:guid}/tags", (Guid noteId, PortalStore store) => Tags(store, noteId));

        api.MapPost("/noteTag/add", (Guid noteId, string tag, PortalStore store) =>
        {
            if (store["notes"].FindBy("note_id", noteId) is null) return ApiResults.NotFound("Note not found.");
            if (string.IsNullOrWhiteSpace(tag)) return ApiResults.BadRequest("A tag is required.");
            var row = store["noteTags"].Add(new JsonObject
            {
                ["tag_id"] = Guid.NewGuid().ToString(),
                ["note_id"] = noteId.ToString(),
                ["tag"] = tag.Trim(),
            });
            row.Remove("id");
            return Results.Json(row);
        });

        api.MapDelete("/noteTag/{tagId:guid}", (Guid tagId, PortalStore store) =>
            store["noteTags"].RemoveWhere(t => Json.ValueEquals(t["tag_id"], tagId)) > 0
                ? ApiResults.EmptyObject()
                : ApiResults.NotFound("Tag not found."));

        api.MapGet("/noteBooks/list", (int? userId, HttpContext ctx, PortalStore store) =>
        {
            var user = ctx.CurrentUser();
            var books = store["noteBooks"].FindAll("account_id", user.AccountId);
            return new JsonArray(books.Select(b => (JsonNode)BookOut(store, b, userId ?? user.UserId)).ToArray());
        });

        api.MapPost("/noteBook/add", (JsonObject body, HttpContext ctx, PortalStore store) =>
        {
            var user = ctx.CurrentUser();
            if (string.IsNullOrWhiteSpace(body.GetString("name"))) return ApiResults.BadRequest("A name is required.");
            var now = DateTimeOffset.Now;
            body["book_id"] = Guid.NewGuid().ToString();
            body["account_id"] = user.AccountId;
            body["creator_id"] = user.UserId;
            body["creator"] = UserName(store, user.UserId);
            body["create_date"] = now;
            body["last_update"] = now;
            return Results.Json(BookOut(store, store["noteBooks"].Add(body), user.UserId));
        });

        api.MapPost("/noteBook/update", (JsonObject body, HttpContext ctx, PortalStore store) =>
        {
            if (store["noteBooks"].FindBy("book_id", body.GetString("book_id")) is not { } book)
                return ApiResults.NotFound("Notebook not found.");
            var updated = store["noteBooks"].Update(book.GetLong("id")!.Value, row =>
            {
                row["name"] = body.GetString("name");
                row["description"] = body.GetString("description");
                row["last_update"] = DateTimeOffset.Now;
            });
            return Results.Json(BookOut(store, updated!, ctx.CurrentUser().UserId));
        });

        api.MapDelete("/noteBook/{bookId:guid}", (Guid bookId, HttpContext ctx, PortalStore store) =>
        {
            if (store["noteBooks"].FindBy("book_id", bookId) is not { } book)
                return ApiResults.NotFound("Notebook not found.");
            if (book.GetInt("creator_id") != ctx.CurrentUser().UserId)
                return ApiResults.Error(StatusCodes.Status403Forbidden, "Only the person who created this notebook can delete it.");
            SetBook(store, n => Json.ValueEquals(n["book_id"], bookId), Guid.Empty);
            store["noteBooks"].Remove(book.GetLong("id")!.Value);
            return ApiResults.EmptyObject();
        });

        api.MapPost("/noteBooks/assign", (JsonObject body, HttpContext ctx, PortalStore store) =>
        {
            var userId = ctx.CurrentUser().UserId;
            var bookId = Guid.TryParse(body.GetString("book_id"), out var b) ? b : Guid.Empty;
            var assign = body.GetBool("assign") ?? false;
            var noteIds = (body["note_ids"] as JsonArray ?? new JsonArray())
                .Select(n => Guid.TryParse(n?.ToString(), out var g) ? g : Guid.Empty).ToHashSet();
            if (assign && store["noteBooks"].FindBy("book_id", bookId) is null)
                return ApiResults.NotFound("Notebook not found.");

            bool Mine(JsonObject n) => Json.ValueEquals(n["creator_id"], userId)
                                       && Guid.TryParse(n.GetString("note_id"), out var id) && noteIds.Contains(id);
            if (assign)
                SetBook(store, Mine, bookId);
            else
                SetBook(store, n => Mine(n) && (bookId == Guid.Empty || Json.ValueEquals(n["book_id"], bookId)), Guid.Empty);
            return ApiResults.EmptyObject();
        });
    }

    private static void SetBook(PortalStore store, Func<JsonObject, bool> which, Guid bookId)
    {
        foreach (var note in store["notes"].Where(which))
            store["notes"].Update(note.GetLong("id")!.Value, row => row["book_id"] = bookId.ToString());
    }

    private static JsonObject NoteOut(PortalStore store, JsonObject note)
    {
        note.Remove("id");
        note["tags"] = Guid.TryParse(note.GetString("note_id"), out var id) ? Tags(store, id) : new JsonArray();
        return note;
    }

    private static JsonObject BookOut(PortalStore store, JsonObject book, int userId)
    {
        book.Remove("id");
        var bookId = book.GetString("book_id");
        book["notes"] = store["notes"].Where(n => Json.ValueEquals(n["creator_id"], userId)
                                                   && string.Equals(n.GetString("book_id"), bookId, StringComparison.OrdinalIgnoreCase)).Count;
        return book;
    }

    private static JsonArray Tags(PortalStore store, Guid noteId) => Rows(store["noteTags"].FindAll("note_id", noteId));

    private static JsonArray Rows(IEnumerable<JsonObject> rows) =>
        new(rows.Select(r => { r.Remove("id"); return (JsonNode)r; }).ToArray());

    private static string UserName(PortalStore store, long userId)
    {
        var user = store["users"].Find(userId);
        return $"{user.GetString("strFirstName")} {user.GetString("strLastName")}".Trim();
    }
}
