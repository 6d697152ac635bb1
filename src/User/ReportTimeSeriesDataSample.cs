using Lordetro.Em2s.Application.TimeSeries;

namespace Lordetro.Em2s.Application.Reporting.User;

/// <summary>
/// A sample as a report shows it: the value in the report unit with its status and quality, its
/// validity, the original raw value and the comment at its time. Converts to and from the platform's
/// sample, which the aggregation works on.
/// </summary>
public class ReportTimeSeriesDataSample
{
    private readonly DataSample<double> dataSample;

    public ReportTimeSeriesDataSample(DataSample<double> dataSample, DataSampleValidityStatus validity)
    {
        this.dataSample = dataSample;
        this.ValidityStatus = validity;
    }

    public DateTime Time => this.dataSample.Time;

    /// <summary>
    /// Gets the value in the report unit; meaningless when <see cref="IsMissing"/>.
    /// </summary>
    public double Value => this.dataSample.Value;

    public bool IsMissing => this.dataSample.IsMissing;

    public DataSampleQuality Quality => this.dataSample.Quality;

    public DataSampleValidityStatus ValidityStatus { get; }

    /// <summary>
    /// Gets the original (raw) value in the report unit, or null when there is none.
    /// </summary>
    public double? OriginalValue { get; init; }

    /// <summary>
    /// Gets the comment shown at the sample's time, or null.
    /// </summary>
    public string? Comment { get; init; }

    public static explicit operator DataSample<double>(ReportTimeSeriesDataSample sample) => sample.dataSample;

    /// <summary>
    /// The validity is worked out from the sample's status and quality; there is no original value
    /// and no comment.
    /// </summary>
    public static explicit operator ReportTimeSeriesDataSample(DataSample<double> sample) => new(sample, ValidityStatusHelper.GetValidityStatus(sample));
}
