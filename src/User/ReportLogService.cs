/*
 * Thin service over the report log repository that checks arguments with ValidationHelper and then
 * forwards each call with its cancellation token; old-entry removal does no check.
 */
using RallavikSystems.Em2s;

namespace Lordetro.Em2s.Application.Reporting.User;

internal class ReportLogService : IReportLogService
{
    readonly IReportLogRepository reportLogRepository;
    public ReportLogService(IReportLogRepository reportLogRepository)
    {
        this.reportLogRepository = reportLogRepository;
    }

    public Task<ICollection<ReportLog>> GetLogsAsync(Guid reportId, CancellationToken cancellationToken)
    {
        ValidationHelper.IsValidId(reportId, nameof(reportId));
        
        // The repository task is returned without awaiting, so its exceptions surface at the
        // caller's await.
        return reportLogRepository.GetLogsAsync(reportId, cancellationToken);
    }

    public Task AddLogsAsync(ReportLogCreationRequest request, CancellationToken cancellationToken)
    {
        ValidationHelper.IsNotNull(request, nameof(request));

        return reportLogRepository.AddLogsAsync(request, cancellationToken);
    }

    public Task RemoveOldLogEntries(CancellationToken cancellationToken)
    {
        // Which entries count as old is decided by the repository.
        return reportLogRepository.RemoveOldLogEntries(cancellationToken);
    }
}
