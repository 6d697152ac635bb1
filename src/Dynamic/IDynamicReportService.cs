/*
 * Declares the same four operations as the dynamic report repository, with identical parameters
 * and return types: listing by query, lookup by id, upsert, and delete by id.
 */
namespace Lordetro.Em2s.Application.Reporting.Dynamic;

/// <summary>
/// Service for handling dynamic reports.
/// </summary>
public interface IDynamicReportService
{
    Task<IReadOnlyCollection<DynamicReport>> GetAllAsync(DynamicReportQuery query,
        CancellationToken cancellationToken = default);

    Task<DynamicReport> GetAsync(Guid id, CancellationToken cancellationToken = default);

    Task<DynamicReport> UpsertAsync(DynamicReport report,
        CancellationToken cancellationToken = default);

    Task<bool> DeleteAsync(Guid id, CancellationToken cancellationToken = default);
}
