using System;
using System.Text.Json.Serialization;

namespace RenraTor.Desktop.Models.Portal;

/// <summary>A platform account — the result of <c>GET /api/portal/account/{accountId}</c>.</summary>
public sealed class PlatformAccount
{
    [JsonPropertyName("account_id")]
    public long AccountId { get; set; }
}

/// <summary>
/// One member of a platform account — rows of <c>GET /api/portal/account/{accountId}/users</c>
/// and the body of <c>POST /api/portal/accountUser/update</c>. <see cref="AccountUserId"/> is the
/// membership record id <c>DELETE /api/portal/accountUser/{accountUserId}</c> takes;
/// <see cref="UserId"/> is the staff member's own id.
/// </summary>
public sealed class PortalAccountUser
{
    [JsonPropertyName("account_user_id")]
    public long AccountUserId { get; set; }

    [JsonPropertyName("user_id")]
    public int UserId { get; set; }

    [JsonPropertyName("first_name")]
    public string FirstName { get; set; }

    [JsonPropertyName("last_name")]
    public string LastName { get; set; }

    [JsonPropertyName("email")]
    public string Email { get; set; }

    /// <summary>"First Last"; empty when both are blank.</summary>
    [JsonIgnore]
    public string FullName => $"{FirstName} {LastName}".Trim();

    /// <summary>The full name, or the email when the name is blank.</summary>
    [JsonIgnore]
    public string DisplayName => !string.IsNullOrWhiteSpace(FullName) ? FullName : Email;
}

/// <summary>
/// The account's editable details — the result of
/// <c>GET /api/portal/accountSettings/{accountId}</c> and the body of
/// <c>POST /api/portal/accountSettings/update</c>.
/// </summary>
public sealed class PortalAccountSettings
{
    [JsonPropertyName("account_id")]
    public long AccountId { get; set; }
}

/// <summary>Body of <c>POST /api/portal/accountUser/invite</c> — invites a person to the account.</summary>
public sealed class PortalAccountInvite
{
}

/// <summary>
/// One subscription of the account — rows of <c>GET /api/portal/account/{accountId}/subscriptions</c>.
/// </summary>
public sealed class PortalAccountSubscription
{
}

/// <summary>One invoice of the account — rows of <c>GET /api/portal/account/{accountId}/invoices</c>.</summary>
public sealed class PortalInvoice
{
}

/// <summary>
/// A staff member's own profile — the result of <c>GET /api/portal/profile/{userId}</c> and the
/// body of <c>POST /api/portal/profile/update</c>.
/// </summary>
public sealed class PortalUserProfile
{
    [JsonPropertyName("intUserID")]
    public int UserId { get; set; }
}
