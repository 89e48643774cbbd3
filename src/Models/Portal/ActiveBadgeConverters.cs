/*
 * Three one-way Avalonia converters for list badges: active flag to a green or grey brush, active
 * flag to a label, and a count to an empty-state flag, each reached through a shared static
 * Instance.
 */
using System.Globalization;
using Avalonia.Data.Converters;
using Avalonia.Media;

namespace RenraTor.Desktop.Models.Portal;

/// <summary>Active flag → badge background: green when active, grey when deactivated.</summary>
public sealed class ActiveBadgeBackgroundConverter : IValueConverter
{
    public static ActiveBadgeBackgroundConverter Instance { get; } = new();

    /// <summary>
    /// Brushes are built once and shared by every badge instead of being parsed per conversion.
    /// </summary>
    private static readonly IBrush Active = new SolidColorBrush(Color.Parse("#1F9D55"));
    private static readonly IBrush Inactive = new SolidColorBrush(Color.Parse("#5B6B7C"));

    /// <summary>
    /// Only a boxed true counts as active; false, null or any non-bool value gives the grey brush.
    /// </summary>
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        value is true ? Active : Inactive;

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        throw new NotSupportedException();
}

/// <summary>Active flag → badge text, "Active" or "Deactivated".</summary>
public sealed class ActiveBadgeTextConverter : IValueConverter
{
    public static ActiveBadgeTextConverter Instance { get; } = new();

    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        value is true ? "Active" : "Deactivated";

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        throw new NotSupportedException();
}

/// <summary>A count → true when it is zero (shows an "empty" message).</summary>
public sealed class ZeroToTrueConverter : IValueConverter
{
    public static ZeroToTrueConverter Instance { get; } = new();

    /// <summary>
    /// Matches only a boxed int 0; a long 0, null or any other type gives false.
    /// </summary>
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        value is 0;

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        throw new NotSupportedException();
}
