/*
 * Counts how many report cells an aggregation or a time series range entry occupies, and a null
 * entry counts as zero. A time series entry adds cells for its value type and for each optional
 * column it includes, then adds the counts of its aggregations.
 */
using System.Diagnostics.CodeAnalysis;
using System.Text.Json.Serialization;

namespace Lordetro.Em2s.Application.Reporting.User;

[ExcludeFromCodeCoverage]
public static class ITimeSeriesRangeCellExtensions
{
    public static int GetUsedCellsCount(this ITimeSeriesAggregationRangeCell? timeSeriesAggregation)
    {
        if (timeSeriesAggregation == null)
        {
            return 0;
        }

        // An aggregation takes one cell for its value and one more when the date is included.
        return timeSeriesAggregation.IncludeDate ? 2 : 1;
    }

    public static int GetUsedCellsCount<TAgg>(this ITimeSeriesRangeCell<TAgg>? timeSeries) where TAgg : ITimeSeriesAggregationRangeCell
    {
        if (timeSeries == null)
        {
            return 0;
        }

        // Both takes two cells, one for Original and one for Confident; an unknown type takes
        // none, though the optional columns still count.
        int range = timeSeries.DisplayValueType switch
        {
            ReportTimeSeriesDisplayValueType.Original
                or ReportTimeSeriesDisplayValueType.Confident => 1,

            ReportTimeSeriesDisplayValueType.Both => 2,
            _ => 0
        };

        if (timeSeries.IncludeDate)
        {
            range++;
        }

        if (timeSeries.IncludeDataValidity)
        {
            range++;
        }

        if (timeSeries.IncludeDataQuality)
        {
            range++;
        }

        if (timeSeries.IncludeDataComment)
        {
            range++;
        }

        // A null aggregation list adds nothing. For example, Both with date and comment, plus one
        // aggregation with date, gives 2+1+1+2 = 6.
        range += timeSeries.Aggregations?.Sum(a => a.GetUsedCellsCount()) ?? 0;

        return range;
    }
}
