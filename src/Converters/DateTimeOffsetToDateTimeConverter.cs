using System.Globalization;
using Avalonia.Data.Converters;

namespace RenraTor.Desktop.Converters;

/// <summary>
/// Lets a date picker (<c>DateTime?</c>) edit a <c>DateTimeOffset</c> or <c>DateTimeOffset?</c>
/// property: shown as local time (no date for an unset one), written back as a local-time offset.
/// </summary>
public sealed class DateTimeOffsetToDateTimeConverter : IValueConverter
{
    public static DateTimeOffsetToDateTimeConverter Instance { get; } = new();

    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        value is DateTimeOffset d && d != default ? d.LocalDateTime : null;

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        value is DateTime d ? new DateTimeOffset(DateTime.SpecifyKind(d, DateTimeKind.Local)) : null;
}
