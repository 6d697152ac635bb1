namespace Lordetro.Em2s.Application.Reporting.User;

/// <summary>
/// What a user report tells about itself: who it is, where it sits and which data sources it reads.
/// </summary>
public interface IUserReportInfo
{
    /// <summary>
    /// Gets the identifier of the report.
    /// </summary>
    Guid Id { get; }

    /// <summary>
    /// Gets the name of the report.
    /// </summary>
    string Name { get; }

    /// <summary>
    /// Gets the description of the report.
    /// </summary>
    string? Description { get; }

    /// <summary>
    /// Gets the identifier of the hierarchy node the report belongs to.
    /// </summary>
    Guid HierarchyNodeId { get; }

    /// <summary>
    /// Returns the data sources of the report's series, in series order.
    /// </summary>
    IReadOnlyCollection<ReportDataSource> GetDataSources();
}
