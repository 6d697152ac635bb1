using RallavikSystems.Em2s.Hierarchies;

namespace Lordetro.Em2s.Application.Reporting.User;

/// <summary>
/// Base of the content provider of one data source type; registered in the container as
/// ReportDataSourceContentProvider&lt;TDataSource&gt;, which is how the report data source manager
/// finds it from a data source's runtime type.
/// </summary>
/// <typeparam name="TDataSource">The data source type served.</typeparam>
public abstract class ReportDataSourceContentProvider<TDataSource> : IReportDataSourceContentProvider
    where TDataSource : ReportDataSource
{
    /// <summary>
    /// Describes the series of the data source as seen from the report's node.
    /// </summary>
    protected abstract Task<ReportTimeSeriesDescription> GetDescriptionAsync(TDataSource dataSource, HierarchyNodeView reportNodeView, CancellationToken cancellationToken = default);

    /// <summary>
    /// Returns the samples of the data source that the query asks for.
    /// </summary>
    protected abstract Task<IReadOnlyList<ReportTimeSeriesDataSample>> GetDataAsync(TDataSource dataSource, ReportContentQuery query, CancellationToken cancellationToken = default);

    /// <summary>
    /// A data source of another type throws <see cref="InvalidCastException"/>.
    /// </summary>
    Task<ReportTimeSeriesDescription> IReportDataSourceContentProvider.GetDescriptionAsync(ReportDataSource dataSource, HierarchyNodeView reportNodeView, CancellationToken cancellationToken)
        => this.GetDescriptionAsync((TDataSource)dataSource, reportNodeView, cancellationToken);

    /// <summary>
    /// A data source of another type throws <see cref="InvalidCastException"/>.
    /// </summary>
    Task<IReadOnlyList<ReportTimeSeriesDataSample>> IReportDataSourceContentProvider.GetDataAsync(ReportDataSource dataSource, ReportContentQuery query, CancellationToken cancellationToken)
        => this.GetDataAsync((TDataSource)dataSource, query, cancellationToken);
}
