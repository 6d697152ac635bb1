/*
 * Routes report data requests to a content provider chosen by the concrete type of the data
 * source. Both public methods check their arguments for null, resolve that provider from the
 * service provider, and pass their own arguments and cancellation token straight to it.
 */
using Microsoft.Extensions.DependencyInjection;

using RallavikSystems.Em2s;
using RallavikSystems.Em2s.Hierarchies;

namespace Lordetro.Em2s.Application.Reporting.User;

internal class ReportDataSourceManager(IServiceProvider serviceProvider)
{
    public async Task<ReportTimeSeriesDescription> GetReportTimeSeriesDescriptionAsync(ReportDataSource dataSource, HierarchyNodeView reportParentNode, CancellationToken cancellationToken = default)
    {
        ValidationHelper.IsNotNull(dataSource, nameof(dataSource));
        ValidationHelper.IsNotNull(reportParentNode, nameof(reportParentNode));

        var contentProvider = GetDataSourceContentProvider(dataSource);

        return await contentProvider.GetDescriptionAsync(dataSource, reportParentNode, cancellationToken);
    }

    public async Task<IReadOnlyList<ReportTimeSeriesDataSample>> GetDataAsync(ReportDataSource dataSource, ReportContentQuery query, CancellationToken cancellationToken = default)
    {
        ValidationHelper.IsNotNull(dataSource, nameof(dataSource));
        ValidationHelper.IsNotNull(query, nameof(query));

        var contentProvider = GetDataSourceContentProvider(dataSource);

        return await contentProvider.GetDataAsync(dataSource, query, cancellationToken);
    }
    
    private IReportDataSourceContentProvider GetDataSourceContentProvider(ReportDataSource dataSource)
    {
        // The generic provider type is closed over the runtime type of the data source, not its
        // declared type, so each concrete data source type needs its own registration;
        // GetRequiredService throws when that exact closed type is not registered.
        var contentProviderType = typeof(ReportDataSourceContentProvider<>).MakeGenericType(dataSource.GetType());

        return serviceProvider.GetRequiredService(contentProviderType) as IReportDataSourceContentProvider;
    }    
}
