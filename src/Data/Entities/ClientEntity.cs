/*
 * Holds one client's contact and profile fields as a row of the Clients table, together with a
 * version number, a last local edit time and two flags for pending sync and local deletion.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace RenraTor.Desktop.Data.Entities
{
    public sealed class ClientEntity : ISyncable
    {
        /// <summary>
        /// The stored model keys Clients on IntCompanyID plus this value, so both must be set
        /// before insert.
        /// </summary>
        [Key]
        public int IntClientID { get; set; }

        public int IntCompanyID { get; set; }

        public string? StrFirstName { get; set; }
        public string? StrLastName { get; set; }
        public string? StrEmail { get; set; }
        public string? StrAddress { get; set; }
        public string? StrCity { get; set; }
        public string? StrState { get; set; }

        public int IntCountryID { get; set; }
        public int IntGender { get; set; }
        public bool BitMobileOptIn { get; set; }

        public long SyncVersion { get; set; }
        public DateTimeOffset LocalUpdatedAtUtc { get; set; }

        public bool IsPendingSync { get; set; }
        public bool IsDeletedLocally { get; set; }
    }
}
