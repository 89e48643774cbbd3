using System;
using System.Text.Json.Serialization;

namespace RenraTor.Desktop.Models.Portal;

/// <summary>
/// One time-clock punch (clock-in with its clock-out, if any) — the result of
/// <c>GET /api/portal/timeClock/last</c> and <c>POST /api/portal/timeClock/punch</c>, and rows of
/// <c>POST /api/portal/punches/account</c> / <c>/punches/user</c>.
/// </summary>
public sealed class TimeClockEntry
{
    [JsonPropertyName("user_id")]
    public int UserId { get; set; }

    /// <summary>True while the shift is open (no clock-out yet).</summary>
    [JsonPropertyName("clocked_in")]
    public bool ClockedIn { get; set; }

    [JsonPropertyName("clock_in_time")]
    public DateTimeOffset ClockInTime { get; set; }

    /// <summary>Time worked so far (open shift) or in all (closed), e.g. "2h 15m".</summary>
    [JsonPropertyName("work_time_str")]
    public string WorkTimeStr { get; set; } = string.Empty;
}

/// <summary>Body of <c>POST /api/portal/timeClock/punch</c> — clocks the user in or out.</summary>
public sealed class TimeClockPunchRequest
{
    [JsonPropertyName("user_id")]
    public int UserId { get; set; }

    [JsonPropertyName("platform_account_id")]
    public long PlatformAccountId { get; set; }

    [JsonPropertyName("type")]
    public string Type { get; set; } = string.Empty;

    [JsonPropertyName("punch_time")]
    public DateTimeOffset PunchTime { get; set; }
}

/// <summary>
/// Body of <c>POST /api/portal/punches/account</c> (every punch in the account) and
/// <c>POST /api/portal/punches/user</c> (one user's punches) over a date range.
/// </summary>
public sealed class PunchRangeRequest
{
}

/// <summary>
/// One logged stretch of work — rows of <c>GET /api/portal/timeLogs/account</c> and
/// <c>GET /api/portal/customer/{companyId}/timeLogs</c>.
/// </summary>
public sealed class PortalTimeLog
{
}

/// <summary>
/// One row of an hours breakdown — rows of <c>GET /api/portal/insights/hoursByPerson</c>,
/// <c>/hoursByActivity</c>, <c>/hoursByProject</c>, <c>/hoursByAccount</c> and
/// <c>/allTimeHoursByService</c>.
/// </summary>
public sealed class InsightsHoursRow
{
}

/// <summary>One team member's summary — rows of <c>GET /api/portal/team/summary</c>.</summary>
public sealed class PortalTeamSummary
{
}

/// <summary>
/// One staff member's workload and hours figures — the result of
/// <c>GET /api/portal/staff/{userId}/stats</c>.
/// </summary>
public sealed class PortalPersonStats
{
}
