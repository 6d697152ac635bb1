/*
 * Carries the samples of one time series together with that series' metadata.
 */
namespace Lordetro.Em2s.Application.Reporting.Dynamic;

using System.Collections.Generic;

public class DynamicReportDataSourceResult : DynamicReportReadOnlyListWrapper<DynamicReportDataSample>
{
    public static readonly DynamicReportDataSourceResult Empty = new(null, null);

    public DynamicReportDataSourceResult(DynamicReportTimeSeriesInformation timeSeriesInformation, IReadOnlyList<DynamicReportDataSample> samples) : base(samples)
    {
        Metadata = timeSeriesInformation;
    }
    public DynamicReportTimeSeriesInformation Metadata { get; }

    /// <summary>
    /// Empty has null metadata, so Exists is false for it.
    /// </summary>
    public bool Exists => Metadata != null;
}
