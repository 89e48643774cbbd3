/*
 * Holds one project row, keyed by IntGroupId, with name, status, dates, progress and task counts,
 * plus the shared sync fields.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace RenraTor.Desktop.Data.Entities
{
    public sealed class ProjectEntity : ISyncable
    {
        [Key]
        public int IntGroupId { get; set; }

        public string? StrGroupName { get; set; }
        public string? StrGroupDescription { get; set; }

        public int IntCompanyId { get; set; }
        /// <summary>
        /// An int AccountId sits beside the long PlatformAccountId; they are separate columns and
        /// nothing here keeps them in step.
        /// </summary>
        public int AccountId { get; set; }
        public long PlatformAccountId { get; set; }

        public string? Status { get; set; }

        public DateTimeOffset CreateDate { get; set; }
        public DateTime? TargetDate { get; set; }
        public DateTime? CompleteDate { get; set; }

        /// <summary>
        /// These counts and the percentage are stored values; no relation to the Tasks table
        /// updates them.
        /// </summary>
        public int Percentage { get; set; }
        public int TotalTasks { get; set; }
        public int TotalTasksOpen { get; set; }
        public int TotalTasksCompleted { get; set; }

        // Sync
        public long SyncVersion { get; set; }
        public DateTimeOffset LocalUpdatedAtUtc { get; set; }

        public bool IsPendingSync { get; set; }
        public bool IsDeletedLocally { get; set; }
    }
}
