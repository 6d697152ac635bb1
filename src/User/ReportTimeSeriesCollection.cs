using System.ComponentModel.DataAnnotations;

namespace Lordetro.Em2s.Application.Reporting.User
{
    /// <summary>
    /// Timeseries collection of a report.  It's located here because report, whatever it's type, has one.
    /// </summary>
    public class ReportTimeSeriesCollection
    {
        /// <summary>
        /// Gets or sets the number of data points to retrieve after end so that we can interpolate at the end timestamp.
        /// </summary>
        public int DataBufferAfter { get; set; }

        /// <summary>
        /// Gets or sets the number of data points to retrieve before start so that we can interpolate at the first timestamp.
        /// </summary>
        public int DataBufferBefore { get; set; }

        /// <summary>
        /// Gets the time series collection that constitute a dynamic or a static report content.
        /// </summary>
        public ICollection<ReportTimeSeries>? TimeSeries { get; set; }
    }
}
