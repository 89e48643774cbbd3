using System;
using System.Text.Json.Serialization;

namespace RenraTor.Desktop.Models.Portal;

/// <summary>
/// One tag on a note — rows of <c>GET /api/portal/note/{noteId}/tags</c> (and of
/// <see cref="PortalNote.Tags"/>), the result of <c>POST /api/portal/noteTag/add</c>.
/// <see cref="TagId"/> is the id <c>DELETE /api/portal/noteTag/{tagId}</c> takes.
/// </summary>
public sealed class PortalNoteTag
{
    [JsonPropertyName("tag_id")]
    public Guid TagId { get; set; }

    [JsonPropertyName("tag")]
    public string Tag { get; set; }
}
