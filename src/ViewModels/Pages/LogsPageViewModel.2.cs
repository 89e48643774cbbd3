using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using RenraTor.Desktop.Api;
using RenraTor.Desktop.Models.Portal;

namespace RenraTor.Desktop.ViewModels.Pages;

/// <summary>
/// Employee picker entry. Id == 0 means "All" (the default option);
/// any other Id is an EmployeeId.
/// </summary>
public sealed record LogFilterOption(int Id, string Label)
{
    public static LogFilterOption All(string label) => new(0, label);
    public override string ToString() => Label;
}

/// <summary>
/// Row wrapper for the Punches (time clock) tab. Computes the display
/// strings the header + rows need without polluting the DTO.
/// </summary>
public sealed class PunchRowViewModel
{
    public PunchRowViewModel(TimeClockEntry entry) { Entry = entry; }

    public TimeClockEntry Entry { get; }

    /// <summary>
    /// Trim drops the extra space when either name part is empty.
    /// </summary>
    public string Name => (Entry.FirstName + " " + Entry.LastName).Trim();
    public string ClockIn => Format(Entry.ClockInTime);
    /// <summary>
    /// "Clocked in" only when the entry is open and no clock-out later than the clock-in was
    /// recorded; otherwise the stored time is shown.
    /// </summary>
    public string ClockOut =>
        Entry.ClockedIn && Entry.ClockOutTime <= Entry.ClockInTime
            ? "Clocked in"
            : Format(Entry.ClockOutTime);
    public string WorkTime =>
        string.IsNullOrWhiteSpace(Entry.WorkTimeStr)
            ? LogsPageViewModel.FormatMinutes(Entry.WorkTimeMinutes)
            : Entry.WorkTimeStr;
    public string Note => Entry.MissedClockout ? "Missed clock-out" : (Entry.Note ?? string.Empty);

    /// <summary>
    /// Dates before the year 2000 show "—", so a default timestamp (year 1) never renders as a real
    /// time. Invariant culture keeps the pattern the same on every machine.
    /// </summary>
    private static string Format(DateTimeOffset value)
        => value.Year >= 2000
            ? value.ToLocalTime().ToString("MM/dd/yyyy h:mm tt", System.Globalization.CultureInfo.InvariantCulture)
            : "—";
}
