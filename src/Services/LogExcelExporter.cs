/*
 * Builds .xlsx exports from two kinds of log lists with ClosedXML. Each public writer creates a
 * one-sheet workbook and has WriteHeader fill row 1. It then writes one record per row from row 2
 * and passes column indexes to FinishSheet for formats, filter, totals and widths before saving to
 * the caller's stream. FinishSheet assumes data fills rows 2 through rowCount + 1, so a writer
 * must never skip or add rows.
 */
using ClosedXML.Excel;
using RenraTor.Desktop.Models.Portal;

namespace RenraTor.Desktop.Services;

/// <summary>
/// Writes activity logs and time clock logs to formatted .xlsx workbooks: a bold header band,
/// auto filters plus a Total row with SUBTOTAL(109, ..) formulas, and proper number / date
/// cell formats so Excel treats the values as values rather than text.
/// </summary>
public static class LogExcelExporter
{
    private const string DateFormat = "mm/dd/yyyy";
    /// <summary>
    /// Excel reads the first "mm" as month and the one after "h:" as minutes.
    /// </summary>
    private const string DateTimeFormat = "mm/dd/yyyy h:mm AM/PM";
    private const string NumberFormat = "#,##0.00";

    public static void WriteActivityLogs(IReadOnlyList<PortalTimeLog> rows, Stream output)
    {
        using var workbook = new XLWorkbook();
        var sheet = workbook.Worksheets.Add("Time Logs");
        string[] headers = ["Entry Person", "Account", "Project", "Task", "Type", "Logged Minutes", "Hours", "Log Time", "Log Date", "Note"];
        WriteHeader(sheet, headers);

        int row = 2;
        foreach (var log in rows)
        {
            sheet.Cell(row, 1).Value = log.UserName ?? string.Empty;
            sheet.Cell(row, 2).Value = log.CompanyName ?? string.Empty;
            sheet.Cell(row, 3).Value = log.GroupName ?? string.Empty;
            sheet.Cell(row, 4).Value = log.TaskName ?? string.Empty;
            sheet.Cell(row, 5).Value = log.ServiceName ?? string.Empty;
            sheet.Cell(row, 6).Value = log.TotalMinutes;
            // Dividing by 60.0 keeps the math in floating point, so 95 minutes gives 1.5833, which
            // rounds to 1.58.
            sheet.Cell(row, 7).Value = Math.Round(log.TotalMinutes / 60.0, 2);
            sheet.Cell(row, 8).Value = log.LogTimeDisplay;
            // A default date leaves the cell blank rather than showing year 1.
            if (log.LogDate != default)
                sheet.Cell(row, 9).Value = log.LogDate;
            sheet.Cell(row, 10).Value = log.Note ?? string.Empty;
            row++;
        }

        FinishSheet(sheet, headers.Length, rows.Count,
            sumColumns: [6, 7], numberColumns: [6, 7], dateColumns: [9], dateTimeColumns: [], noteColumn: 10);
        workbook.SaveAs(output);
    }

    public static void WriteTimeClock(IReadOnlyList<TimeClockEntry> rows, Stream output)
    {
        using var workbook = new XLWorkbook();
        var sheet = workbook.Worksheets.Add("Time Clock Logs");
        string[] headers = ["First Name", "Last Name", "Clock In", "Clock Out", "Work Time (Minutes)", "Hours", "Note"];
        WriteHeader(sheet, headers);

        int row = 2;
        foreach (var log in rows)
        {
            // Counts as still clocked in only when flagged and no clock-out later than the
            // clock-in exists; such rows show text instead of a clock-out time.
            bool clockedIn = log.ClockedIn && log.ClockOutTime <= log.ClockInTime;
            sheet.Cell(row, 1).Value = log.FirstName ?? string.Empty;
            sheet.Cell(row, 2).Value = log.LastName ?? string.Empty;
            // Converts to local time and unwraps to a DateTime so Excel stores a real date value;
            // times before 2000 stay blank.
            if (IsSet(log.ClockInTime)) sheet.Cell(row, 3).Value = log.ClockInTime.ToLocalTime().DateTime;
            if (clockedIn)
                sheet.Cell(row, 4).Value = "Clocked in";
            else if (IsSet(log.ClockOutTime))
                sheet.Cell(row, 4).Value = log.ClockOutTime.ToLocalTime().DateTime;
            sheet.Cell(row, 5).Value = log.WorkTimeMinutes;
            sheet.Cell(row, 6).Value = Math.Round(log.WorkTimeMinutes / 60.0, 2);
            // The missed clock-out marker replaces any note.
            sheet.Cell(row, 7).Value = log.MissedClockout ? "Missed clock-out" : log.Note ?? string.Empty;
            row++;
        }

        FinishSheet(sheet, headers.Length, rows.Count,
            sumColumns: [5, 6], numberColumns: [5, 6], dateColumns: [], dateTimeColumns: [3, 4], noteColumn: 7);
        workbook.SaveAs(output);
    }

    // Timestamps before the year 2000 (such as the default DateTime) are treated as blank.
    private static bool IsSet(DateTimeOffset value) => value.Year >= 2000;

    private static void WriteHeader(IXLWorksheet sheet, string[] headers)
    {
        for (int i = 0; i < headers.Length; i++)
            sheet.Cell(1, i + 1).Value = headers[i];

        var band = sheet.Range(1, 1, 1, headers.Length);
        band.Style.Font.Bold = true;
        band.Style.Fill.BackgroundColor = XLColor.FromHtml("#00325E");
        band.Style.Font.FontColor = XLColor.White;
        sheet.SheetView.FreezeRows(1);
    }

    private static void FinishSheet(
        IXLWorksheet sheet, int columnCount, int rowCount,
        int[] sumColumns, int[] numberColumns, int[] dateColumns, int[] dateTimeColumns, int noteColumn)
    {
        // Row 1 is the header, so 3 records fill rows 2–4 and lastDataRow is 4.
        int lastDataRow = rowCount + 1;

        foreach (int column in numberColumns)
            sheet.Column(column).Style.NumberFormat.Format = NumberFormat;
        foreach (int column in dateColumns)
            sheet.Column(column).Style.DateFormat.Format = DateFormat;
        foreach (int column in dateTimeColumns)
            sheet.Column(column).Style.DateFormat.Format = DateTimeFormat;

        // An empty list gets no filter and no Total row, but its column formats are still set.
        if (rowCount > 0)
        {
            sheet.Range(1, 1, lastDataRow, columnCount).SetAutoFilter();

            int total = lastDataRow + 1;
            sheet.Cell(total, 1).Value = "Total";
            foreach (int column in sumColumns)
            {
                string letter = XLHelper.GetColumnLetterFromNumber(column);
                // Function 109 sums only visible rows, so the total follows the auto filter; with
                // 3 records, column 6 gives SUBTOTAL(109,F2:F4). The Total row sits just below the
                // filtered range, so filtering never hides it.
                sheet.Cell(total, column).FormulaA1 = $"SUBTOTAL(109,{letter}2:{letter}{lastDataRow})";
            }
            sheet.Row(total).Style.Font.Bold = true;
            sheet.Range(total, 1, total, columnCount).Style.Border.TopBorder = XLBorderStyleValues.Thin;
        }

        // Widths are measured from rows 1 through lastDataRow, capped at row 500, so the Total row
        // and very long lists don't drive column widths.
        sheet.Columns(1, columnCount).AdjustToContents(1, Math.Min(lastDataRow, 500));

        // Keep a runaway note column from stretching across the sheet.
        var notes = sheet.Column(noteColumn);
        // The cap is applied after autofit, and wrapping lets long notes grow the row height
        // instead.
        if (notes.Width > 60) notes.Width = 60;
        notes.Style.Alignment.WrapText = true;
    }
}
