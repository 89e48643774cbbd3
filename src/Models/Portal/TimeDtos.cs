using System;
using System.Globalization;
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

    [JsonPropertyName("first_name")]
    public string? FirstName { get; set; }

    [JsonPropertyName("last_name")]
    public string? LastName { get; set; }

    /// <summary>Default while the shift is open.</summary>
    [JsonPropertyName("clock_out_time")]
    public DateTimeOffset ClockOutTime { get; set; }

    [JsonPropertyName("work_time_minutes")]
    public double WorkTimeMinutes { get; set; }

    /// <summary>True when the shift was never clocked out.</summary>
    [JsonPropertyName("missed_clockout")]
    public bool MissedClockout { get; set; }

    [JsonPropertyName("note")]
    public string? Note { get; set; }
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
    [JsonPropertyName("platform_account_id")]
    public long AccountId { get; set; }

    [JsonPropertyName("user_id")]
    public int UserId { get; set; }

    [JsonPropertyName("start")]
    public DateTimeOffset Start { get; set; }

    [JsonPropertyName("end")]
    public DateTimeOffset End { get; set; }
}

/// <summary>
/// One logged stretch of work — rows of <c>GET /api/portal/timeLogs/account</c> and
/// <c>GET /api/portal/customer/{companyId}/timeLogs</c>.
/// </summary>
public sealed class PortalTimeLog
{
    [JsonPropertyName("log_date")]
    public DateTime LogDate { get; set; }

    /// <summary>Who logged the time.</summary>
    [JsonPropertyName("user_name")]
    public string? UserName { get; set; }

    /// <summary>The customer the task belongs to.</summary>
    [JsonPropertyName("company_name")]
    public string? CompanyName { get; set; }

    /// <summary>The project the task belongs to.</summary>
    [JsonPropertyName("group_name")]
    public string? GroupName { get; set; }

    [JsonPropertyName("task_name")]
    public string? TaskName { get; set; }

    /// <summary>The service (activity) logged; blank for time logged without one.</summary>
    [JsonPropertyName("service_name")]
    public string? ServiceName { get; set; }

    [JsonPropertyName("total_minutes")]
    public int TotalMinutes { get; set; }

    [JsonPropertyName("note")]
    public string? Note { get; set; }

    /// <summary>The logged time, e.g. "2h 30m" or "45m".</summary>
    [JsonIgnore]
    public string LogTimeDisplay => TotalMinutes < 60 ? $"{TotalMinutes}m" : $"{TotalMinutes / 60}h {TotalMinutes % 60}m";
}

/// <summary>
/// One row of an hours breakdown — rows of <c>GET /api/portal/insights/hoursByPerson</c>,
/// <c>/hoursByActivity</c>, <c>/hoursByProject</c>, <c>/hoursByAccount</c> and
/// <c>/allTimeHoursByService</c>.
/// </summary>
public sealed class InsightsHoursRow
{
    /// <summary>The service (activity) name; blank for time logged without one.</summary>
    [JsonPropertyName("service")]
    public string Service { get; set; }

    [JsonPropertyName("hours")]
    public decimal Hours { get; set; }
}

/// <summary>One team member's summary — rows of <c>GET /api/portal/team/summary</c>.</summary>
public sealed class PortalTeamSummary
{
    [JsonPropertyName("user_id")]
    public long UserId { get; set; }

    [JsonPropertyName("user_name")]
    public string UserName { get; set; }

    [JsonPropertyName("email")]
    public string Email { get; set; }

    /// <summary>The member's workload from their open tasks: "Light", "Normal" or "Heavy".</summary>
    [JsonPropertyName("workload")]
    public string Workload { get; set; }

    /// <summary>Open tasks in progress.</summary>
    [JsonPropertyName("focus_tasks")]
    public int FocusTasks { get; set; }

    [JsonPropertyName("pinned_tasks")]
    public int PinnedTasks { get; set; }

    [JsonPropertyName("open_tasks")]
    public int OpenTasks { get; set; }

    /// <summary>The member's open task of highest priority; 0 = none.</summary>
    [JsonPropertyName("most_important_task_id")]
    public long MostImportantTaskId { get; set; }

    [JsonPropertyName("most_important_task")]
    public string MostImportantTask { get; set; }

    [JsonPropertyName("hours_last_week")]
    public decimal HoursLastWeek { get; set; }

    /// <summary>Time log entries last week.</summary>
    [JsonPropertyName("logs_last_week")]
    public int LogsLastWeek { get; set; }

    [JsonPropertyName("hours_this_week")]
    public decimal HoursThisWeek { get; set; }

    [JsonPropertyName("logs_this_week")]
    public int LogsThisWeek { get; set; }

    [JsonIgnore]
    public bool IsHeavyWorkload => string.Equals(Workload, "Heavy", StringComparison.OrdinalIgnoreCase);

    [JsonIgnore]
    public bool HasMostImportantTask => MostImportantTaskId > 0;

    /// <summary>e.g. "7.5h".</summary>
    [JsonIgnore]
    public string HoursLastWeekText => HoursLastWeek.ToString("0.#", CultureInfo.InvariantCulture) + "h";

    [JsonIgnore]
    public string LogsLastWeekText => $"{LogsLastWeek} entries";

    [JsonIgnore]
    public string HoursThisWeekText => HoursThisWeek.ToString("0.#", CultureInfo.InvariantCulture) + "h";

    [JsonIgnore]
    public string LogsThisWeekText => $"{LogsThisWeek} entries";
}

/// <summary>
/// One staff member's workload and hours figures — the result of
/// <c>GET /api/portal/staff/{userId}/stats</c>.
/// </summary>
public sealed class PortalPersonStats
{
    /// <summary>Open tasks whose due day has passed.</summary>
    [JsonPropertyName("past_due")]
    public int PastDue { get; set; }

    [JsonPropertyName("hours_this_week")]
    public decimal HoursThisWeek { get; set; }

    [JsonPropertyName("hours_this_month")]
    public decimal HoursThisMonth { get; set; }

    [JsonPropertyName("hours_last_month")]
    public decimal HoursLastMonth { get; set; }

    [JsonPropertyName("open_tasks")]
    public int OpenTasks { get; set; }

    [JsonPropertyName("due_this_week")]
    public int DueThisWeek { get; set; }

    [JsonPropertyName("due_next_week")]
    public int DueNextWeek { get; set; }
}
