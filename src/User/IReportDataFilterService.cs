/*
 * Looks up report data filters by hierarchy name and report id, either all of them as a read-only
 * collection or one by its string filter id.
 */
using System.Collections.ObjectModel;

namespace Lordetro.Em2s.Application.Reporting.User;

public interface IReportDataFilterService
{
    Task<ReadOnlyCollection<IReportDataFilter>> GetReportDataFilters(string hierarchyName, Guid reportId, CancellationToken cancellationToken);

    Task<IReportDataFilter> GetReportDataFilter(string hierarchyName, Guid reportId, string reportFilterId, CancellationToken cancellationToken);
}
