/*
 * Stores report logs. It reads one report's logs, adds logs from a request, and removes old
 * entries with no cutoff argument.
 */
using System;

namespace Lordetro.Em2s.Application.Reporting.User;

public interface IReportLogRepository
{
    Task<ICollection<ReportLog>> GetLogsAsync(Guid reportId, CancellationToken cancellationToken);

    Task AddLogsAsync(ReportLogCreationRequest request, CancellationToken cancellationToken);

    Task RemoveOldLogEntries(CancellationToken cancellationToken);
}
