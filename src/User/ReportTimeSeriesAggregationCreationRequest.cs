using System.ComponentModel.DataAnnotations;

namespace Lordetro.Em2s.Application.Reporting.User
{
    /// <summary>
    /// Contains the aggregation settings of a column to create.
    /// </summary>
    public class ReportTimeSeriesAggregationCreationRequest : ITimeSeriesAggregationRangeCell
    {
        /// <summary>
        /// Gets the aggregation method type.
        /// </summary>
        public ReportAggregationMethodType AggregationMethod { get; init; }

        /// <summary>
        /// Gets the maximum gap of the aggregation method.
        /// </summary>
        [Required]
        public string? MaximumGap { get; init; }

        /// <summary>
        /// Gets a value indicating whether cell includes date information.
        /// </summary>
        public bool IncludeDate { get; init; }

        /// <summary>
        /// Gets the aggregation period.
        /// </summary>
        [Required]
        public ReportPeriod AggregationPeriod { get; init; }
    }
}
