/*
 * Turns a service's hours into a text label and a bar width scaled against the largest hours
 * value.
 */
using System;
using System.Globalization;

namespace RenraTor.Desktop.ViewModels.Pages;

/// <summary>
/// Proportional bar used on the Activity chart.
/// </summary>
public sealed class ActivityHoursBar
{
    private const double MaxBarWidth = 320;

    public ActivityHoursBar(string service, decimal hours, decimal max)
    {
        Service = service;
        HoursDisplay = hours.ToString("0.#", CultureInfo.InvariantCulture) + "h";
        // For example, 5 hours with a max of 10 gives 160. The width never drops below 2, or it is
        // 0 when max is not positive.
        BarWidth = max <= 0 ? 0 : Math.Max(2, (double)(hours / max) * MaxBarWidth);
    }

    public string Service { get; }
    public string HoursDisplay { get; }
    public double BarWidth { get; }
}
