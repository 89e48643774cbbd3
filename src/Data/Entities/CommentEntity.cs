/*
 * Holds one comment on a task, with its author, text and attachment fields, and the same four sync
 * fields the other entities carry.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace RenraTor.Desktop.Data.Entities
{
    public sealed class CommentEntity : ISyncable
    {
        /// <summary>
        /// The model marks this generated on add, so a Guid left empty is filled in by EF Core when
        /// the row is added.
        /// </summary>
        [Key]
        public Guid CommentId { get; set; }

        public long TaskId { get; set; }
        public int UserId { get; set; }
        public string? Creator { get; set; }

        public string? Comment { get; set; }
        public string? AttachmentFile { get; set; }
        public string? AttachmentUrl { get; set; }

        public DateTimeOffset CommentDate { get; set; }

        // Sync
        public long SyncVersion { get; set; }
        public DateTimeOffset LocalUpdatedAtUtc { get; set; }

        public bool IsPendingSync { get; set; }
        public bool IsDeletedLocally { get; set; }
    }
}
