/*
 * Describes one queued change as four required strings plus attempt count, last attempt time and
 * last error; it has no sync fields of its own.
 */
using System;

namespace RenraTor.Desktop.Data.Entities
{
    public sealed class MutationQueueItem
    {
        public long Id { get; set; }

        public required string EntityType { get; set; }
        public required string Operation { get; set; }
        public required string EntityIdKey { get; set; }

        public required string Body { get; set; }
        /// <summary>
        /// Set when the object is constructed, not when it is saved.
        /// </summary>
        public DateTimeOffset CreatedAt { get; set; } = DateTimeOffset.UtcNow;
        public int AttemptCount { get; set; } = 0;
        public DateTimeOffset? LastAttemptAt { get; set; }
        public string? LastError { get; set; }
    }
}
