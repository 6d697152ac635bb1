// Stand-in for the host platform's compute methods and time series aggregation engine (not available here).
using RallavikSystems.Em2s.ComputeMethods;

namespace RallavikSystems.Em2s.ComputeMethods
{
    public enum AggregateType { Average, Maximum, Minimum, Sum, Count, RectangleIntegral, TrapezoidalIntegral, StandardDeviation, Last, Median }

    /// <summary>The period a compute method works on, and the services it may use; the aggregation here needs only the period end.</summary>
    public class ComputeMethodContext
    {
        public ComputeMethodContext(System.IServiceProvider serviceProvider, DateTime start, DateTime end) => End = end;

        public DateTime End { get; }
    }

    /// <summary>A compute method's context and parameters; the aggregation here takes no parameters.</summary>
    public class AggregationContext
    {
        public AggregationContext(ComputeMethodContext computeMethodContext, IReadOnlyDictionary<string, object?>? parameters) => ComputeMethodContext = computeMethodContext;

        public ComputeMethodContext ComputeMethodContext { get; }
    }
}

namespace RallavikSystems.Em2s.TimeSeries
{
    /// <summary>Aggregates the samples of one period into one sample stamped at the period start.</summary>
    public static class TimeSeriesAggregation
    {
        /// <summary>
        /// Missing samples are left out. An empty slice, or one without a present value (except for
        /// Count), gives a missing sample. Integrals are in value-hours: the rectangle one holds each
        /// value until the next sample (the last until the period end), the trapezoidal one joins
        /// consecutive samples. The result takes the worst quality of the samples used.
        /// </summary>
        public static DataSample<double> Aggregate(AggregateType type, DateTime periodStart, AggregationContext context, IReadOnlyList<DataSample<double>> slice)
        {
            var present = slice.Where(s => !s.IsMissing).OrderBy(s => s.Time).ToList();
            if (slice.Count == 0 || (present.Count == 0 && type != AggregateType.Count))
            {
                return DataSample<double>.CreateMissing(periodStart);
            }

            var values = present.Select(s => s.Value).ToList();
            var periodEnd = context.ComputeMethodContext.End;
            double Hours(DateTime from, DateTime to) => (to - from).TotalHours;

            var value = type switch
            {
                AggregateType.Average => values.Average(),
                AggregateType.Maximum => values.Max(),
                AggregateType.Minimum => values.Min(),
                AggregateType.Sum => values.Sum(),
                AggregateType.Count => values.Count,
                AggregateType.Last => values[^1],
                AggregateType.Median => Median(values),
                AggregateType.StandardDeviation => Math.Sqrt(values.Select(v => Math.Pow(v - values.Average(), 2)).Average()),
                AggregateType.RectangleIntegral => present.Select((s, i) => s.Value * Hours(s.Time, i + 1 < present.Count ? present[i + 1].Time : periodEnd)).Sum(),
                AggregateType.TrapezoidalIntegral => present.Skip(1).Select((s, i) => (present[i].Value + s.Value) / 2 * Hours(present[i].Time, s.Time)).Sum(),
                _ => throw new ArgumentOutOfRangeException(nameof(type), type, null)
            };

            var quality = present.Count == 0 ? DataSampleQuality.Good : present.Max(s => s.Quality);
            return new DataSample<double>(periodStart, value, DataSampleStatus.Raw, quality);
        }

        private static double Median(List<double> values)
        {
            var sorted = values.Order().ToList();
            var middle = sorted.Count / 2;
            return sorted.Count % 2 == 1 ? sorted[middle] : (sorted[middle - 1] + sorted[middle]) / 2;
        }
    }
}
