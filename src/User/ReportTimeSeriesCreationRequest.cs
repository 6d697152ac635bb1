using System.ComponentModel.DataAnnotations;

namespace Lordetro.Em2s.Application.Reporting.User
{
    /// <summary>
    /// Represents a mapping between a destination - an Excel cell - and a chart time series.
    /// </summary>
    public class ReportTimeSeriesCreationRequest : ITimeSeriesRangeCell<ReportTimeSeriesAggregationCreationRequest>
    {
        /// <summary>
        /// Gets the data source information that provide data source identifier and mathematical operation to apply.
        /// </summary>
        public ReportDataSource DataSource { get; init; } = null!;

        /// <summary>
        /// Gets a value indicating whether cell includes date information.
        /// </summary>
        public bool IncludeDate { get; init; }

        /// <summary>
        /// Gets the display value type.
        /// </summary>
        public ReportTimeSeriesDisplayValueType DisplayValueType { get; init; }

        /// <summary>
        /// Gets a value indicating whether cell includes data comment information.
        /// </summary>
        public bool IncludeDataComment { get; init; }

        /// <summary>
        /// Gets a value indicating whether cell includes data validity information.
        /// </summary>
        public bool IncludeDataValidity { get; init; }

        /// <summary>
        /// Gets a value indicating whether cell includes data quality information.
        /// </summary>
        public bool IncludeDataQuality { get; init; }

        /// <summary>
        /// Gets a value indicating whether cell includes previous data.
        /// </summary>
        public bool IncludePreviousData { get; init; }

        /// <summary>
        /// Gets a value indicating whether cell includes next data.
        /// </summary>
        public bool IncludeNextData { get; init; }

        /// <summary>
        /// Gets a value indicating whether to include time series infos.
        /// </summary>
        public bool IncludeTimeSeriesInfos { get; init; }

        /// <summary>
        /// Gets the time series aggregations.
        /// </summary>
        [Required]
        public ICollection<ReportTimeSeriesAggregationCreationRequest> Aggregations { get; init; } = null!;
    }
}
