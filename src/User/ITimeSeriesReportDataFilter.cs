using RallavikSystems.Em2s.TimeSeries;

namespace Lordetro.Em2s.Application.Reporting.User;

/// <summary>
/// A report data filter that narrows the time series queries of the default content provider. Each
/// method receives the query the provider would run and returns the one to run instead.
/// </summary>
public interface ITimeSeriesReportDataFilter : IReportDataFilter
{
    /// <summary>
    /// Adjusts the query of the last sample before the interval.
    /// </summary>
    InstantTimeSeriesQuery UpdatePreviousDataQuery(UpdatePreviousDataQueryContext context);

    /// <summary>
    /// Adjusts the query of the samples of the interval.
    /// </summary>
    IntervalTimeSeriesQuery UpdateMainDataQuery(UpdateMainDataQueryContext context);

    /// <summary>
    /// Adjusts the query of the first sample after the interval.
    /// </summary>
    InstantTimeSeriesQuery UpdateNextDataQuery(UpdateGetNextDataQueryContext context);
}

/// <summary>
/// The content query and the query of the last sample before its interval.
/// </summary>
public record UpdatePreviousDataQueryContext(ReportContentQuery ContentQuery, InstantTimeSeriesQuery Query);

/// <summary>
/// The content query and the query of the samples of its interval.
/// </summary>
public record UpdateMainDataQueryContext(ReportContentQuery ContentQuery, IntervalTimeSeriesQuery Query);

/// <summary>
/// The content query and the query of the first sample after its interval.
/// </summary>
public record UpdateGetNextDataQueryContext(ReportContentQuery ContentQuery, InstantTimeSeriesQuery Query);
