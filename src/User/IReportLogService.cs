/*
 * Mirrors IReportLogRepository member for member: log reads, additions and removal of old entries,
 * with the same signatures.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Lordetro.Em2s.Application.Reporting.User;

public interface IReportLogService
{
    Task<ICollection<ReportLog>> GetLogsAsync(Guid reportId, CancellationToken cancellationToken);

    Task AddLogsAsync(ReportLogCreationRequest request, CancellationToken cancellationToken);

    Task RemoveOldLogEntries(CancellationToken cancellationToken);
}
