/*
 * Builds localized report file names and display names from a report name, a period and a start
 * time. Both public methods go through GetName, which converts the start into the time service's
 * time zone, computes a Monday-based week number, picks a resource template by period type and
 * formats it with the local start, the week number and the report name. GetFileName first checks
 * that the extension provider recognizes the extension and then appends it, while GetDisplayName
 * appends nothing.
 */
using System.Globalization;

using RallavikSystems.Em2s;

using static Lordetro.Em2s.Application.Reporting.ReportingResources;

namespace Lordetro.Em2s.Application.Reporting.User;

internal class ReportFileNameProvider(ITimeService timeService, IReportFileExtensionProvider fileExtensionProvider) : IReportFileNameProvider
{
    private readonly IReportFileExtensionProvider fileExtensionProvider = fileExtensionProvider;
    private readonly ITimeService timeService = timeService ?? throw new ArgumentNullException(nameof(timeService));

    public string GetFileName(string reportName, ReportPeriod reportPeriod, string fileExtension, DateTime start, CultureInfo cultureInfo)
    {
        // The extension string itself is treated as a path, so '.xlsx' passes, while 'xlsx' with
        // no dot, or an empty string, yields no extension and is rejected.
        if (!this.fileExtensionProvider.TryGetFileFormat(fileExtension, out _))
        {
            throw new InvalidOperationException("The file extension '" + fileExtension + "' is not supported.");
        }

        return GetName(reportName, reportPeriod, fileExtension, start, cultureInfo);
    }

    public string GetDisplayName(string reportName, ReportPeriod reportPeriod, DateTime start, CultureInfo cultureInfo)
    {
        return GetName(reportName, reportPeriod, string.Empty, start, cultureInfo);
    }

    private static int GetWeekNumber(DateTime date, CultureInfo cultureInfo)
    {
        // Sunday (0) counts as day 7, and the date is moved to the Thursday of its Monday-based
        // week, so a week is numbered in the year that holds its Thursday; for example, a Sunday 1
        // January whose Thursday fell on 29 December gets the previous year's last week number.
        var dayOfWeek = (int)cultureInfo.Calendar.GetDayOfWeek(date);
        return cultureInfo.Calendar.GetWeekOfYear(date.AddDays(4 - (dayOfWeek == 0 ? 7 : dayOfWeek)), CalendarWeekRule.FirstFourDayWeek, DayOfWeek.Monday);
    }

    private string GetName(string reportName, ReportPeriod reportPeriod, string fileExtension, DateTime start, CultureInfo cultureInfo)
    {
        if (string.IsNullOrEmpty(reportName))
        {
            throw new ArgumentNullException(nameof(reportName));
        }

        if (reportPeriod == null)
        {
            throw new ArgumentNullException(nameof(reportPeriod));
        }

        if (cultureInfo == null)
        {
            throw new ArgumentNullException(nameof(cultureInfo));
        }

        // The local time, not the given start, drives both the week number and the formatted date.
        var localStart = TimeZoneInfo.ConvertTime(start, this.timeService.TimeZone);
        var weekNumber = GetWeekNumber(localStart, cultureInfo);

        // Second periods throw NotSupportedException, whereas values outside the known period
        // types throw ArgumentOutOfRangeException.
        var template = reportPeriod.PeriodType switch
                       {
                           ReportPeriodType.Year => ReportingResources.ResourceManager.GetString("Report_FileName_Year", cultureInfo),
                           ReportPeriodType.Month => ReportingResources.ResourceManager.GetString("Report_FileName_Month", cultureInfo),
                           ReportPeriodType.Week => ReportingResources.ResourceManager.GetString("Report_FileName_YearWeek", cultureInfo),
                           ReportPeriodType.Day => ReportingResources.ResourceManager.GetString("Report_FileName_MonthDay", cultureInfo),
                           ReportPeriodType.Hour => ReportingResources.ResourceManager.GetString("Report_FileName_Hour", cultureInfo),
                           ReportPeriodType.Minute => ReportingResources.ResourceManager.GetString("Report_FileName_Minute", cultureInfo),
                           ReportPeriodType.Second => throw new NotSupportedException($"Invalid report period type '{reportPeriod.PeriodType}'"),
                           _ => throw new ArgumentOutOfRangeException($"Invalid report period type '{reportPeriod.PeriodType}'"),
                       };

        // In the template, {0} is the local start, {1} the week number and {2} the report name,
        // all formatted with the given culture.
        return string.Format(cultureInfo, template, localStart, weekNumber, reportName) + fileExtension;
    }
}
