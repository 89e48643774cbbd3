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
}

/// <summary>Body of <c>POST /api/portal/timeClock/punch</c> — clocks the user in or out.</summary>
public sealed class TimeClockPunchRequest
{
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
