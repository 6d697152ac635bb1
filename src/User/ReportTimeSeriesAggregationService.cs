using System;
using System.Collections.Generic;
using RallavikSystems.Em2s.ComputeMethods;
using RallavikSystems.Em2s.TimeSeries;

namespace Lordetro.Em2s.Application.Reporting.User
{
    /// <summary>
    /// Aggregates samples into one result per recurring period that starts within the requested
    /// range, using the shared aggregation engine.
    /// </summary>
    internal class ReportTimeSeriesAggregationService : IReportTimeSeriesAggregationService
    {
        private readonly System.IServiceProvider serviceProvider;

        public ReportTimeSeriesAggregationService(System.IServiceProvider serviceProvider)
        {
            this.serviceProvider = serviceProvider;
        }

        /// <inheritdoc />
        public ICollection<ReportTimeSeriesDataSample> Aggregate(ReportAggregationMethodType method, DateTime start, DateTime end, IReadOnlyList<ReportTimeSeriesDataSample> dataCollection, RallavikSystems.Em2s.RecurringPeriod period, string timeZoneId)
        {
            RallavikSystems.Em2s.ValidationHelper.IsNotNullOrWhiteSpace(timeZoneId, nameof(timeZoneId));
            // FindSystemTimeZoneById throws for an unknown id, so an invalid time zone fails at
            // this call.
            var timeZone = TimeZoneInfo.FindSystemTimeZoneById(timeZoneId) ?? throw new InvalidOperationException($"The time zone info associated to time zone id '{timeZoneId}' was not found.");

            var resultSamples = new List<ReportTimeSeriesDataSample>();
            // Samples must be in ascending time order, because the index only moves forward across
            // periods.
            var samples = dataCollection.Select(d => (DataSample<double>)d).ToArray();
            // Aligns to the last period boundary before start. The loop then begins at the
            // boundary after it (start itself when start is a boundary), and it ends once a
            // period start reaches end.
            var realStart = period.GetPrevious(start, timeZone);
            var index = 0;
            for (var periodStart = period.GetNext(realStart, timeZone); periodStart < end; periodStart = period.GetNext(periodStart, timeZone))
            {
                var periodEnd = period.GetNext(periodStart, timeZone);
                // Move start index to point at the first sample in the period.
                for (; index < samples.Length && samples[index].Time < periodStart; index++)
                    ;
                // Once all samples are consumed, the remaining periods are skipped instead of
                // producing empty aggregations.
                if (index == samples.Length)
                    break;
                // Move end index up to (not including) the first sample not in the period.
                var endIndex = index;
                // Periods are half-open [periodStart, periodEnd): a sample exactly at periodEnd
                // belongs to the next period. For example, with daily periods and samples at
                // 00:00, 12:00 and 24:00, only the first two fall in the first day.
                for (; endIndex < samples.Length && samples[endIndex].Time < periodEnd; endIndex++)
                    ;
                // Get the slice of entries over which the aggregation should take place.
                var numberOfSamples = endIndex - index;
                // The slice can be empty when no sample falls in a period that is followed by
                // later samples, and it is still passed to the aggregation.
                var slice = new DataSample<double>[numberOfSamples];
                Array.Copy(samples, index, slice, 0, numberOfSamples);
                // Move current index the the start of next period.
                index = endIndex;
                // Aggregate the slice and add the result to the list.
                var context = new AggregationContext(new ComputeMethodContext(serviceProvider, periodStart, periodEnd), null);
                // A method that is missing from MappingTypes throws KeyNotFoundException here.
                resultSamples.Add((ReportTimeSeriesDataSample)TimeSeriesAggregation.Aggregate(MappingTypes[method], periodStart, context, slice));
            }
            return resultSamples;
        }

        /// <summary>
        /// They are different sets of duplicated enum.
        /// </summary>
        private static readonly Dictionary<ReportAggregationMethodType, AggregateType> MappingTypes = new()
        {
            { ReportAggregationMethodType.Average, AggregateType.Average },
            { ReportAggregationMethodType.Maximum, AggregateType.Maximum },
            { ReportAggregationMethodType.Minimum, AggregateType.Minimum },
            { ReportAggregationMethodType.Sum, AggregateType.Sum },
            { ReportAggregationMethodType.Count, AggregateType.Count },
            { ReportAggregationMethodType.RectangleIntegral, AggregateType.RectangleIntegral },
            { ReportAggregationMethodType.TrapezoidalIntegral, AggregateType.TrapezoidalIntegral },
            { ReportAggregationMethodType.StandardDeviation, AggregateType.StandardDeviation },
            { ReportAggregationMethodType.Last, AggregateType.Last },
            { ReportAggregationMethodType.Median, AggregateType.Median }
        };
    }
}
