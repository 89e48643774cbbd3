/*
 * Holds one account row with plan, seat, owner, status and Stripe identifier fields, plus the sync
 * fields marked below.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace RenraTor.Desktop.Data.Entities
{
    public sealed class PlatformAccountEntity : ISyncable
    {
        /// <summary>
        /// The model generates this on add, so leaving it 0 lets the store assign the key.
        /// </summary>
        [Key]
        public long AccountId { get; set; }

        public string? Name { get; set; }
        public string? PlanType { get; set; }
        public int Seats { get; set; }

        public int CreatorId { get; set; }
        public int OwnerId { get; set; }

        public DateTimeOffset CreateDate { get; set; }
        public string? Status { get; set; }

        /// <summary>
        /// Both Stripe ids are nullable text with no index.
        /// </summary>
        public string? StripeSubscriptionId { get; set; }
        public string? StripeCustomerId { get; set; }

        // ISyncable
        public long SyncVersion { get; set; }
        public DateTimeOffset LocalUpdatedAtUtc { get; set; }
        public bool IsPendingSync { get; set; }
        public bool IsDeletedLocally { get; set; }
    }
}
