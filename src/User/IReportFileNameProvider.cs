/*
 * Builds the file name and the display name for a report from its name, period, start time and
 * culture. Only the file name takes an extension.
 */
using System.Globalization;

namespace Lordetro.Em2s.Application.Reporting.User;

internal interface IReportFileNameProvider
{
    string GetFileName(
        string reportName,
        ReportPeriod reportPeriod,
        string fileExtension,
        DateTime start,
        CultureInfo cultureInfo);

    string GetDisplayName(
        string reportName,
        ReportPeriod reportPeriod,
        DateTime start,
        CultureInfo cultureInfo);
}
