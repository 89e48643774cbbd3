/*
 * Maps the Portal's sign-in JSON onto C# properties; each JsonPropertyName gives the exact key
 * System.Text.Json reads and writes, so renaming a property keeps its wire name.
 */
using System.Text.Json.Serialization;

namespace RenraTor.Desktop.Models;

/// <summary>
/// The signed-in user as the Portal returns it from sign-in and from the session check.
/// </summary>
public sealed class LoginToken
{
    [JsonPropertyName("intUserID")]
    public int IntUserID { get; set; }

    /// <summary>
    /// PlatformAccountId is long while IntUserID is int; a user id beyond the int range would fail
    /// to deserialize.
    /// </summary>
    [JsonPropertyName("platformAccountId")]
    public long PlatformAccountId { get; set; }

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

    /// <summary>
    /// Role and PlanType arrive as raw strings; nothing here checks their values.
    /// </summary>
    [JsonPropertyName("role")]
    public string? Role { get; set; }

    [JsonPropertyName("platformAccountName")]
    public string? PlatformAccountName { get; set; }

    [JsonPropertyName("planType")]
    public string? PlanType { get; set; }
}
