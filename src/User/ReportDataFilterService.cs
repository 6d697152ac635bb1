/*
 * Resolves data filters for a report by loading it in minimal form, pairing it with the hierarchy
 * name in a query, and asking every registered provider for filters. One method returns the
 * filters of all providers combined, in provider order. The other checks providers in sequence and
 * returns the first filter whose Id matches.
 */
using System.Collections.ObjectModel;

namespace Lordetro.Em2s.Application.Reporting.User;

public class ReportDataFilterService : IReportDataFilterService
{
    private readonly IEnumerable<IReportDataFilterProvider> dataFilterProviders;
    private readonly IReportService reportConfigurationService;

    public ReportDataFilterService(
        IEnumerable<IReportDataFilterProvider> dataFilterProviders,
        IReportService reportConfigurationService
    )
    {
        this.dataFilterProviders = dataFilterProviders;
        this.reportConfigurationService = reportConfigurationService;
    }
    
    public async Task<ReadOnlyCollection<IReportDataFilter>> GetReportDataFilters(string hierarchyName, Guid reportId, CancellationToken cancellationToken)
    {
        var report = await GetReport(hierarchyName, reportId, cancellationToken);
        
        var query = new ReportDataFilterQuery(hierarchyName, report);

        // SelectMany flattens provider results in enumeration order, and ToArray materializes them
        // once so the read-only wrapper holds a fixed list.
        return
            new ReadOnlyCollection<IReportDataFilter>
            (
                dataFilterProviders
                .SelectMany(p => p.GetFilters(query))
                .ToArray()
            );
    }

    public async Task<IReportDataFilter?> GetReportDataFilter(string hierarchyName, Guid reportId, string reportFilterId, CancellationToken cancellationToken)
    {
        var report = await GetReport(hierarchyName, reportId, cancellationToken);
        
        var query = new ReportDataFilterQuery(hierarchyName, report);

        foreach (var provider in dataFilterProviders)
        {
            // Ids use ordinal string equality, so case matters; if a provider lists several
            // matches, its first wins.
            var filter = provider.GetFilters(query).FirstOrDefault(f => f.Id == reportFilterId);

            if (filter is not null)
            {
                return filter;
            }
        }

        // Returns null when no provider has a matching filter, including when no providers are
        // registered.
        return default;
    }
    
    private async Task<Report> GetReport(string hierarchyName, Guid reportId, CancellationToken cancellationToken)
    {
        return await reportConfigurationService.GetAsync(hierarchyName, reportId, ReportQueryExpandType.Minimal, cancellationToken);
    }
}
