namespace Lordetro.Em2s.Application.Reporting.User;

/// <summary>
/// What a content provider is asked for: the samples of [FromDate, ToDate), optionally the last one
/// before and the first one after, narrowed by the report data filter when one is chosen.
/// </summary>
/// <param name="FromDate">The start of the interval (UTC, inclusive).</param>
/// <param name="ToDate">The end of the interval (UTC, exclusive).</param>
/// <param name="IncludePreviousData">Whether the last sample before the interval is wanted.</param>
/// <param name="IncludeNextData">Whether the first sample after the interval is wanted.</param>
/// <param name="Filter">The report data filter, or null.</param>
public record ReportContentQuery(
    DateTime FromDate,
    DateTime ToDate,
    bool IncludePreviousData,
    bool IncludeNextData,
    IReportDataFilter? Filter);
