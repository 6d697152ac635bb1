using System.ComponentModel.DataAnnotations;

namespace Lordetro.Em2s.Application.Reporting.User
{
    /// <summary>
    /// Timeseries collection of a report.  It's located here because report, whatever it's type, has one.
    /// </summary>
    public class ReportTimeSeriesCollectionCreationRequest
    {
        /// <summary>
        /// Gets the number of data points to retrieve (because of SQL request that does not support open ended intervals) after end so
        /// that we can interpolate at the end timestamp.
        /// </summary>
        public int DataBufferAfter { get; init; }

        /// <summary>
        /// Gets the number of data points to retrieve (because of SQL request that does not support open ended intervals) before start so
        /// that we can interpolate at the first timestamp.
        /// </summary>
        public int DataBufferBefore { get; init; }

        /// <summary>
        /// Gets the time series collection that constitute a dynamic or a static report content.
        /// </summary>
        [Required]
        public ICollection<ReportTimeSeriesCreationRequest> TimeSeries { get; init; } = null!;
    }
}
