using System;
using System.Text.Json.Serialization;

namespace RenraTor.Desktop.Models.Portal;

/// <summary>A platform account — the result of <c>GET /api/portal/account/{accountId}</c>.</summary>
public sealed class PlatformAccount
{
    [JsonPropertyName("account_id")]
    public long AccountId { get; set; }

    /// <summary>AI tokens the plan allows; 0 for an indefinite licence (with usage also 0).</summary>
    [JsonPropertyName("ai_token_allowance")]
    public int AiTokenAllowance { get; set; }

    [JsonPropertyName("ai_token_usage")]
    public int AiTokenUsage { get; set; }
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
    public string FirstName { get; set; } = string.Empty;

    [JsonPropertyName("last_name")]
    public string LastName { get; set; } = string.Empty;

    [JsonPropertyName("email")]
    public string Email { get; set; } = string.Empty;

    /// <summary>The raw role value: "admin", "projectmanager" or "user".</summary>
    [JsonPropertyName("role")]
    public string Role { get; set; } = string.Empty;

    [JsonPropertyName("support")]
    public bool Support { get; set; }

    [JsonIgnore]
    public string FullName => $"{FirstName} {LastName}".Trim();

    /// <summary>"Alex Admin" → "AA"; the e-mail's first letter when there is no name.</summary>
    [JsonIgnore]
    public string Initials
    {
        get
        {
            var initials = string.Concat(new[] { FirstName, LastName }
                .Where(n => !string.IsNullOrWhiteSpace(n))
                .Select(n => char.ToUpperInvariant(n.Trim()[0])));
            return initials.Length > 0 ? initials : Email.Length > 0 ? Email[..1].ToUpperInvariant() : "?";
        }
    }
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

    [JsonPropertyName("name")]
    public string? Name { get; set; }

    [JsonPropertyName("industry")]
    public string? Industry { get; set; }

    [JsonPropertyName("primary_contact")]
    public string? PrimaryContact { get; set; }

    [JsonPropertyName("phone")]
    public string? Phone { get; set; }

    [JsonPropertyName("email")]
    public string? Email { get; set; }

    [JsonPropertyName("address_line1")]
    public string? AddressLine1 { get; set; }

    [JsonPropertyName("address_line2")]
    public string? AddressLine2 { get; set; }

    [JsonPropertyName("city")]
    public string? City { get; set; }

    [JsonPropertyName("state")]
    public string? State { get; set; }

    [JsonPropertyName("zip_code")]
    public string? ZipCode { get; set; }

    [JsonPropertyName("country")]
    public string? Country { get; set; }
}

/// <summary>Body of <c>POST /api/portal/accountUser/invite</c> — invites a person to the account.</summary>
public sealed class PortalAccountInvite
{
    [JsonPropertyName("account_id")]
    public long AccountId { get; set; }

    [JsonPropertyName("first_name")]
    public string FirstName { get; set; } = string.Empty;

    [JsonPropertyName("last_name")]
    public string LastName { get; set; } = string.Empty;

    [JsonPropertyName("email")]
    public string Email { get; set; } = string.Empty;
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
    public int IntUserID { get; set; }

    [JsonPropertyName("strFirstName")]
    public string? StrFirstName { get; set; }

    [JsonPropertyName("strLastName")]
    public string? StrLastName { get; set; }

    [JsonPropertyName("strEmail")]
    public string? StrEmail { get; set; }

    [JsonPropertyName("strMobilePhone")]
    public string? StrMobilePhone { get; set; }

    [JsonPropertyName("strAddress")]
    public string? StrAddress { get; set; }

    [JsonPropertyName("strCity")]
    public string? StrCity { get; set; }

    [JsonPropertyName("strState")]
    public string? StrState { get; set; }

    [JsonPropertyName("strZip")]
    public string? StrZip { get; set; }

    [JsonPropertyName("bitMobileOptIn")]
    public bool BitMobileOptIn { get; set; }

    /// <summary>A new password, or empty to keep the current one.</summary>
    [JsonPropertyName("strPassword")]
    public string? StrPassword { get; set; }
}
