using System;
using System.Text.Json.Serialization;

namespace RenraTor.Desktop.Models.Portal;

/// <summary>
/// A client (an individual participant under a company) — rows of
/// <c>GET /api/portal/customer/{companyId}/clients</c>. <see cref="ClientId"/> is the id the
/// <c>/api/portal/client/...</c> routes take.
/// </summary>
public sealed class PortalClient
{
    [JsonPropertyName("intClientID")]
    public int ClientId { get; set; }

    [JsonPropertyName("strFirstName")]
    public string FirstName { get; set; }

    [JsonPropertyName("strLastName")]
    public string LastName { get; set; }

    [JsonPropertyName("strEmail")]
    public string Email { get; set; }

    [JsonPropertyName("bitActive")]
    public bool IsActive { get; set; }

    /// <summary>"First Last".</summary>
    [JsonIgnore]
    public string Name => $"{FirstName} {LastName}".Trim();

    /// <summary>
    /// Whether the client sees every ticket of the company ("all") rather than only its own; filled
    /// from the company's <see cref="ClientTicketVisibility"/> rows.
    /// </summary>
    [JsonIgnore]
    public bool AllTickets { get; set; }
}

/// <summary>
/// Which tickets one client of a company may see — rows of
/// <c>GET /api/portal/customer/{companyId}/ticketVisibility</c>; set with
/// <c>POST /api/portal/client/ticketVisibility</c>.
/// </summary>
public sealed class ClientTicketVisibility
{
    [JsonPropertyName("intClientID")]
    public int ClientId { get; set; }

    /// <summary>"all" (every ticket of the company) or "own" (only tickets the client submitted).</summary>
    [JsonPropertyName("visibility")]
    public string Visibility { get; set; }
}

/// <summary>
/// One staff member on a project — rows of <c>GET /api/portal/project/{groupId}/staff</c>.
/// <see cref="UserId"/> is the id <c>DELETE /api/portal/project/{groupId}/member/{userId}</c> takes.
/// </summary>
public sealed class PortalProjectStaff
{
    [JsonPropertyName("intUserID")]
    public int UserId { get; set; }

    [JsonPropertyName("strFirstName")]
    public string FirstName { get; set; }

    [JsonPropertyName("strLastName")]
    public string LastName { get; set; }

    [JsonPropertyName("strEmail")]
    public string Email { get; set; }

    /// <summary>"First Last"; empty when both are blank.</summary>
    [JsonIgnore]
    public string FullName => $"{FirstName} {LastName}".Trim();

    /// <summary>The full name, or the email when the name is blank.</summary>
    [JsonIgnore]
    public string DisplayName => !string.IsNullOrWhiteSpace(FullName) ? FullName : Email;
}
