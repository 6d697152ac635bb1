using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace Lordetro.Em2s.Application.Reporting.User
{
    /// <summary>
    /// Represents a mapping between a destination - an Excel cell - and a chart time series.
    /// </summary>
    public class ReportTimeSeries : ValidationResult, ITimeSeriesRangeCell<ReportTimeSeriesAggregation>
    {
        /// <summary>
        /// Gets or sets the position (i.e. an index starting from 0). This is needed because a time series becomes a set of separators in
        /// the case it is corrupted - e.g. in the case the associated data source has been deleted, whereas it can mapped to more
        /// than one column.
        /// </summary>
        public int Position { get; set; }

        /// <summary>
        /// Gets or sets the data source information that provide data source identifier and mathematical operation to apply.
        /// Note that this object is the one that user must change if he want to change a time series.  The containing object
        /// is useless when creating a new revision, because after revision creation, all time series space reserved for an
        /// object is reset.
        /// </summary>
        public ReportDataSource DataSource { get; set; } = null!;

        /// <summary>
        /// Gets the time series metadata (name, path).  It is filled when the time series is validated and is not serialized.
        /// </summary>
        [JsonIgnore]
        public ReportTimeSeriesDescription? Metadata { get; set; }

        /// <summary>
        /// Gets the time series name.
        /// </summary>
        public string? Name => Metadata?.Name;

        /// <summary>
        /// Gets the time series description.
        /// </summary>
        public string? Description => Metadata?.Description;

        /// <summary>
        /// Gets the time series path.
        /// </summary>
        public string? TimeSeriesPath => Metadata?.Path;

        /// <summary>
        /// Gets the time series unit symbol.
        /// </summary>
        public string? UnitSymbol => Metadata?.UnitSymbol;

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
        public ICollection<ReportTimeSeriesAggregation>? Aggregations { get; init; }

        /// <summary>
        /// Returns a value indicating whether this time-series is actually a separator.
        /// </summary>
        public bool IsSeparator() => DataSource is null;

        /// <inheritdoc />
        public override string ToString() => $"Report Time Series '{Name}' ('{TimeSeriesPath}') with '{DataSource}' data source";
    }
}
