/*
 * Holds one user row with contact details, plan and role values, a company id and an account id,
 * plus the shared sync fields.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace RenraTor.Desktop.Data.Entities
{
    public sealed class UserEntity : ISyncable
    {
        [Key]
        public int IntUserID { get; set; }

        public string? StrFirstName { get; set; }
        public string? StrLastName { get; set; }
        public string? StrEmail { get; set; }
        public string? StrAddress { get; set; }
        public string? StrCity { get; set; }
        public string? StrState { get; set; }
        public string? StrZip { get; set; }
        public string? StrMobilePhone { get; set; }
        /// <summary>
        /// The Role text and the IntRole number are independent columns; neither is derived from
        /// the other here.
        /// </summary>
        public string? Role {get; set;}

        public string? PlanType { get; set; }
        public int IntUserType { get; set; }
        public int IntRole { get; set; }
        
        public bool BellezaPro { get; set; }
        public int IntCompanyID { get; set; }

        /// <summary>
        /// Unlike Companies and Projects, the model has no index on this column for Users.
        /// </summary>
        public long PlatformAccountId { get; set; }
        public long SyncVersion { get; set; }
        public DateTimeOffset LocalUpdatedAtUtc { get; set; }
        public bool IsPendingSync { get; set; }
        public bool IsDeletedLocally { get; set; }
    }
}
