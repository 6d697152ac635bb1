namespace Lordetro.Em2s.Application.Reporting.User
{
    /// <summary>
    /// Represents aggregation setting of the column.
    /// </summary>
    public class ReportTimeSeriesAggregation : ITimeSeriesAggregationRangeCell
    {
        /// <summary>
        /// Gets the aggregation method type.
        /// </summary>
        public ReportAggregationMethodType AggregationMethod { get; init; }

        /// <summary>
        /// Gets the maximum gap of the aggregation method.
        /// </summary>
        public string? MaximumGap { get; init; }

        /// <summary>
        /// Gets a value indicating whether cell includes date information.
        /// </summary>
        public bool IncludeDate { get; init; }

        /// <summary>
        /// Gets the position of aggregation.
        /// </summary>
        public int Position { get; init; }

        /// <summary>
        /// Gets the aggregation period.
        /// </summary>
        public ReportPeriod AggregationPeriod { get; init; }

        /// <summary>
        /// Returns the number of columns used for this aggregation.
        /// </summary>
        public int GetNumberOfColumnUsed()
        {
           // The date takes a column next to the value, so an aggregation uses two columns with
           // the date included and one without.
           if (!IncludeDate)
            {
                return 1;
            }
            return 2;
        }
    }
}
