/*
 * Stores one task as a plain row keyed by TaskId: its project and optional milestone, text and
 * flags, creator, dates, and the version and flags that track syncing.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace RenraTor.Desktop.Data.Entities
{
    /// <summary>
    /// Local copy of a task. Its project is the GroupId of a ProjectEntity.
    /// </summary>
    public sealed class TaskEntity : ISyncable
    {
        /// <summary>
        /// [Key] makes TaskId the primary key, so every row must carry a distinct value.
        /// </summary>
        [Key]
        public long TaskId { get; set; }

        public int GroupId { get; set; }
        public long? MilestoneId { get; set; }

        public string? Task { get; set; }
        public string? Description { get; set; }
        public string? Status { get; set; }
        public string? Priority { get; set; }
        public int Percentage { get; set; }
        public bool Pinned { get; set; }
        public bool IsBillable { get; set; }

        public string? Creator { get; set; }
        public int CreatorId { get; set; }

        public DateTime CreationDate { get; set; }
        public DateTimeOffset Start { get; set; }
        public DateTimeOffset End { get; set; }
        /// <summary>
        /// Nullable, unlike Start and End, which hold default(DateTimeOffset) when never set.
        /// </summary>
        public DateTimeOffset? CompleteDate { get; set; }

        // Sync
        public long SyncVersion { get; set; }
        public DateTimeOffset LocalUpdatedAtUtc { get; set; }

        public bool IsPendingSync { get; set; }
        public bool IsDeletedLocally { get; set; }
    }
}
