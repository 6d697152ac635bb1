using System.Text.Json.Serialization;

namespace Lordetro.Em2s.Application.Reporting.User;

/// <summary>
/// Description of a report.
/// </summary>
public class Report : IUserReportInfo
{
    /// <inheritdoc />
    public string? Description { get; set; }

    /// <inheritdoc />
    public required Guid Id { get; set; }

    /// <inheritdoc />
    public required string Name { get; init; }

    /// <inheritdoc />
    [JsonIgnore]
    Guid IUserReportInfo.HierarchyNodeId => ParentId;

    /// <inheritdoc />
    public Guid ParentId { get; set; }

    /// <summary>
    /// The report period.
    /// </summary>
    public required ReportPeriod Period { get; init; }

    /// <summary>
    /// The duration of the previous period.<br/> This value is only useful when the <see cref="Period"/> value is <see cref="ReportPeriod.Custom"/>.
    /// </summary>
    public TimeSpan? PreviousPeriod { get; init; }

    /// <summary>
    /// The durection of the next period.<br/> This value is only usefull when the <see cref="Period"/> value is <see cref="ReportPeriod.Custom"/>.
    /// </summary>
    public TimeSpan? NextPeriod { get; init; }

    /// <summary>
    /// Type of the report.
    /// </summary>
    public IReportType? ReportType { get; init; }

    /// <summary>
    /// Culture code in which the report was created.
    /// </summary>
    public string? LanguageCode { get; init; }

    /// <summary>
    /// A value indicates if this report is a personal report.
    /// </summary>
    public bool IsPersonal { get; set; }

    /// <summary>
    /// The identity of the user.
    /// </summary>
    public string CreatedBy { get; set; } = null!;

    /// <summary>
    /// The created date.
    /// </summary>
    public DateTime CreatedDate { get; set; } = DateTime.UtcNow;

    /// <summary>
    /// The identity of the last modified user.
    /// </summary>
    public string LastModifiedBy { get; set; } = null!;

    /// <summary>
    /// The last modified date.
    /// </summary>
    public DateTime LastModifiedDate { get; set; } = DateTime.UtcNow;

    /// <summary>
    /// Time series collection data for the report.
    /// </summary>
    public ReportTimeSeriesCollection? TimeSeriesCollection { get; init; }

    /// <summary>
    /// Template (layout) of the report if it contains unique layout. Can be <see langword="null"/>.
    /// </summary>
    public ReportTemplate? Template { get; set; }

    /// <summary>
    /// Template library to use to generate the report. Can be <see langword="null"/>.
    /// </summary>
    public ReportTemplateLibrary? TemplateLibrary { get; set; }

    /// <summary>
    /// Report version number.
    /// </summary>
    public int VersionNumber { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether the report is compatible with EM2S V1 (EM2S.WebAPI.Reporting).
    /// </summary>
    public bool? IsCompatibleV1 { get; set; }

    /// <summary>
    /// Gets or sets the report supported formats.
    /// </summary>
    public IReadOnlyCollection<ReportFileFormat>? SupportedFormats { get; set; }

    /// <summary>
    /// Gets or sets the report generation default format.
    /// </summary>
    public ReportFileFormat? DefaultGenerationFormat { get; set; }

    /// <inheritdoc />
    public IReadOnlyCollection<ReportDataSource> GetDataSources()
    {
        // A report without a collection or with no series gives an empty array rather than null,
        // so callers can enumerate without checks.
        if (TimeSeriesCollection?.TimeSeries is null || TimeSeriesCollection.TimeSeries.Count < 1)
        {
            return Array.Empty<ReportDataSource>();
        }

        // One data source per series in collection order; ToArray takes a snapshot, so later edits
        // to the collection do not change the returned array.
        return TimeSeriesCollection.TimeSeries.Select(t => t.DataSource).ToArray();
    }
}
