/*
 * Declares storage for dynamic reports: listing by query, fetching by id, upserting a report and
 * getting a report back, and deleting by id with a boolean result.
 */
namespace Lordetro.Em2s.Application.Reporting.Dynamic;

public interface IDynamicReportRepository
{
    Task<IReadOnlyCollection<DynamicReport>> GetAllAsync(
        DynamicReportQuery query, CancellationToken cancellationToken = default);

    Task<DynamicReport> GetAsync(
        Guid id, CancellationToken cancellationToken = default);

    Task<DynamicReport> UpsertAsync(
        DynamicReport report, CancellationToken cancellationToken = default);

    Task<bool> DeleteAsync(
        Guid id, CancellationToken cancellationToken = default);
}
