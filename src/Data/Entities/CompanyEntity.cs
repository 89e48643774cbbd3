/*
 * Holds one company row for the Companies table, tied to a user and an account only by plain id
 * values, plus the shared sync fields.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace RenraTor.Desktop.Data.Entities
{
    public sealed class CompanyEntity : ISyncable
    {
        [Key]
        public int IntCompanyID { get; set; }

        public int IntUserID { get; set; }
        public int IntClients { get; set; }
        /// <summary>
        /// A DateTime with no offset, kept apart from the offset-aware LocalUpdatedAtUtc.
        /// </summary>
        public DateTime DtmLastUpdated { get; set; }

        public string? StrCompanyName { get; set; }

        public long PlatformAccountId { get; set; }
        public long SyncVersion { get; set; }
        public DateTimeOffset LocalUpdatedAtUtc { get; set; }

        public bool IsPendingSync { get; set; }
        public bool IsDeletedLocally { get; set; }
    }
}
