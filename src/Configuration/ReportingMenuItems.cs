/*
 * Defines reporting keys; each item key is the group key followed by a dot and its own suffix.
 */
namespace Lordetro.Em2s.Application.Reporting.Configuration;

internal static class ReportingMenuItems
{
    public const string Group = "core.reports";
    public const string UserReports = $"{Group}.user-reports";
    public const string DynamicReports = $"{Group}.dynamic-reports";
}
