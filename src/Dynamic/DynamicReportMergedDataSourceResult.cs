namespace Lordetro.Em2s.Application.Reporting.Dynamic;
using System.Collections.Generic;

/// <summary>
/// Samples for a set of time series grouped by the time
/// (<see cref="DynamicReportDataSample.Time"/>)
/// of the sample measurement.
/// </summary>
/// <remarks>
/// This class wraps the <see cref="DynamicReportReadOnlyListWrapper{T}"/> in the case of output type
/// is <see cref="DynamicReportMergedDataSample"/>.
/// </remarks>
public class DynamicReportMergedDataSourceResult : DynamicReportReadOnlyListWrapper<DynamicReportMergedDataSample>
{
    /// <summary>
    /// Both lists may be null; each becomes an empty wrapper.
    /// </summary>
    public DynamicReportMergedDataSourceResult(
        IReadOnlyList<DynamicReportMergedDataSample> samples,
        IReadOnlyList<DynamicReportTimeSeriesInformation> metadata
        ) : base(samples)
    {
        // Wrapping the metadata gives it the same null tolerance and out-of-range default as the
        // samples.
        Metadata = new DynamicReportReadOnlyListWrapper<DynamicReportTimeSeriesInformation>(metadata);
    }

    public DynamicReportReadOnlyListWrapper<DynamicReportTimeSeriesInformation> Metadata { get; }
}
