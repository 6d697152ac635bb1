/*
 * Passes reads, upserts and deletes of dynamic reports straight to the repository without checks
 * of its own. Errors, the behavior for an unknown id, the stored form of an upserted report and
 * the delete result all come from the repository unchanged.
 */
namespace Lordetro.Em2s.Application.Reporting.Dynamic;

internal class DynamicReportService : IDynamicReportService
{
    private readonly IDynamicReportRepository repository;

    public DynamicReportService(IDynamicReportRepository repository)
    {
        this.repository = repository;
    }

    public Task<IReadOnlyCollection<DynamicReport>> GetAllAsync(DynamicReportQuery query, CancellationToken cancellationToken = default)
    {
        return this.repository.GetAllAsync(query, cancellationToken);
    }

    public Task<DynamicReport> GetAsync(Guid id, CancellationToken cancellationToken = default)
    {
        return this.repository.GetAsync(id, cancellationToken);
    }

    public Task<DynamicReport> UpsertAsync(DynamicReport report, CancellationToken cancellationToken = default)
    {
        return this.repository.UpsertAsync(report, cancellationToken);
    }

    public Task<bool> DeleteAsync(Guid id, CancellationToken cancellationToken = default)
    {
        return this.repository.DeleteAsync(id, cancellationToken);
    }
}
