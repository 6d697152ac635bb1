namespace Lordetro.Em2s.Application.Reporting.User;

/// <summary>
/// This class contains metadata about reports.
/// </summary>
public class ReportsChunk
{
    /// <summary>
    /// Gets or sets the reports in the chunk.
    /// </summary>
    public ICollection<Report> Reports { get; set; }

    /// <summary>
    /// Gets or sets the total reports count in the data source.
    /// </summary>
    public int TotalReportsCount { get; set; }
}
