/*
 * Reduces time series samples between start and end with the chosen aggregation method. The work
 * follows a RecurringPeriod and a time zone id and returns a new collection synchronously.
 */
using System.Collections.Generic;

namespace Lordetro.Em2s.Application.Reporting.User;

public interface IReportTimeSeriesAggregationService
{
    ICollection<ReportTimeSeriesDataSample> Aggregate(
        ReportAggregationMethodType method,
        DateTime start,
        DateTime end,
        IReadOnlyList<ReportTimeSeriesDataSample> dataCollection,
        RallavikSystems.Em2s.RecurringPeriod period,
        string timeZoneId
    );
}
