using RallavikSystems.Em2s.Hierarchies;

namespace Lordetro.Em2s.Application.Reporting.User;

/// <summary>
/// Serves the description and the samples of the report data sources of one kind.
/// </summary>
public interface IReportDataSourceContentProvider
{
    /// <summary>
    /// Describes the series of the data source as seen from the report's node; an error
    /// description when it cannot be found there.
    /// </summary>
    Task<ReportTimeSeriesDescription> GetDescriptionAsync(ReportDataSource dataSource, HierarchyNodeView reportNodeView, CancellationToken cancellationToken = default);

    /// <summary>
    /// Returns the samples of the data source that the query asks for, in time order.
    /// </summary>
    Task<IReadOnlyList<ReportTimeSeriesDataSample>> GetDataAsync(ReportDataSource dataSource, ReportContentQuery query, CancellationToken cancellationToken = default);
}
