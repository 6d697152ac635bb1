using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Lordetro.Em2s.Application.Reporting.User;

/// <summary>
/// Time series aggregation range cell interface.
/// The structure used to compute values for a given time range
/// </summary>
public interface ITimeSeriesAggregationRangeCell
{
    /// <summary>
    /// Tells whether each aggregated range carries its start date.
    /// </summary>
    bool IncludeDate { get; }
}

/// <summary>
/// Time series output range cell interface.
/// The structure used to compute values for a given time range
/// </summary>
public interface ITimeSeriesRangeCell<TAgg> where TAgg : ITimeSeriesAggregationRangeCell
{
    /// <summary>
    /// Is internally used to determine whether the range start is formatted as a date or not when exporting.
    /// </summary>
    bool IncludeDate { get; }

    /// <summary>
    /// "Original" display the original values <see cref="ReportTimeSeriesMeasurement.Value"/>.
    /// "Confident" display the original values <see cref="ReportTimeSeriesMeasurement.ConfidentValueCorrection"/>.
    /// "Both" display both original values.
    /// </summary>
    ReportTimeSeriesDisplayValueType DisplayValueType { get; }

    /// <summary>
    /// If <see langword="true" />, the data comment <see cref="ReportTimeSeriesMeasurement.Comment"/>
    /// will be included in the <see cref="ReportTimeSeriesDataSampleCollection{TAgg}.Comment"/>.
    /// When computing <see cref="ReportTimeSeriesDataSampleCollection{TAgg}.Comment"/> from multiple samples,
    /// the most frequent comment will be used.
    /// </summary>
    bool IncludeDataComment { get; }

    /// <summary>
    /// If <see langword="true" />, the data validity <see cref="ReportTimeSeriesMeasurement.IsValid"/>
    /// will be computed and included in the <see cref="ReportTimeSeriesDataSampleCollection{TAgg}.IsValid"/>.
    /// When computing <see cref="ReportTimeSeriesDataSampleCollection{TAgg}.IsValid"/> from multiple samples,
    /// it will be <strong>true</strong> only if all samples are valid.
    /// </summary>
    bool IncludeDataValidity { get; }

    /// <summary>
    /// If <see langword="true" />, the data validity <see cref="ReportTimeSeriesMeasurement.Quality"/>
    /// will be computed and included in the <see cref="ReportTimeSeriesDataSampleCollection{TAgg}.Quality"/>.
    /// When computing <see cref="ReportTimeSeriesDataSampleCollection{TAgg}.Quality"/> from multiple samples,
    /// the worst quality will be used.
    /// </summary>
    bool IncludeDataQuality { get; }

    /// <summary>
    /// The aggregations to use.
    /// Cannot be null.
    /// At least one element.
    /// </summary>
    ICollection<TAgg> Aggregations { get; }
}

/// <summary>
/// Flags: Both equals Original | Confident, which is 3, so test members with HasFlag rather than
/// equality.
/// </summary>
[Flags]
[JsonConverter(typeof(JsonStringEnumConverter))]
public enum ReportTimeSeriesDisplayValueType
{
    /// <summary>
    /// None is 0, meaning no value column is displayed.
    /// </summary>
    None = 0,
    Original = 1 << 0,
    Confident = 1 << 1,
    Both = Original | Confident
}
