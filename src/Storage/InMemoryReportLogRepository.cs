using System.Collections.Concurrent;
using Microsoft.Extensions.Options;

namespace Lordetro.Em2s.Application.Reporting.Storage;

/// <summary>
/// In-memory report execution log, kept for <see cref="ReportLogOptions.ExecutionLogDaysKept"/> days.
/// Each entry is kept as the request that added it (as given, not copied); every read builds fresh
/// log entries from them.
/// </summary>
internal sealed class InMemoryReportLogRepository : IReportLogRepository
{
    private readonly ConcurrentDictionary<Guid, ReportLogCreationRequest> logs = new();
    private readonly ITimeService timeService;
    private readonly ReportLogOptions options;

    public InMemoryReportLogRepository(ITimeService timeService, IOptions<ReportLogOptions> options)
    {
        this.timeService = timeService;
        this.options = options.Value;
    }

    /// <summary>
    /// The report's log entries, newest first.
    /// </summary>
    public Task<ICollection<ReportLog>> GetLogsAsync(Guid reportId, CancellationToken cancellationToken)
    {
        ICollection<ReportLog> result = this.logs.Values
            .Where(l => l.ReportId == reportId)
            .OrderByDescending(l => l.TimeStart)
            .Select(ToLog)
            .ToList();
        return Task.FromResult(result);
    }

    public Task AddLogsAsync(ReportLogCreationRequest request, CancellationToken cancellationToken)
    {
        _ = this.logs.TryAdd(Guid.NewGuid(), request);
        return Task.CompletedTask;
    }

    /// <summary>
    /// Removes the entries that started more than ExecutionLogDaysKept days ago.
    /// </summary>
    public Task RemoveOldLogEntries(CancellationToken cancellationToken)
    {
        var limit = this.timeService.GetCurrentUtcTime().AddDays(-this.options.ExecutionLogDaysKept);
        foreach (var (id, log) in this.logs)
        {
            if (log.TimeStart < limit)
            {
                _ = this.logs.TryRemove(id, out _);
            }
        }

        return Task.CompletedTask;
    }

    private static ReportLog ToLog(ReportLogCreationRequest request) => new()
    {
        ReportId = request.ReportId,
        Format = request.Format,
        TimeStart = request.TimeStart,
        TimeEnd = request.TimeEnd,
        TimeDataRetrieval = request.TimeDataRetrieval,
        TimeProcessing = request.TimeProcessing,
        TimeRendering = request.TimeRendering,
        Status = request.Status,
        ByteCount = request.ByteCount,
        RowCount = request.RowCount,
        Parameters = request.Parameters is { } parameters
            ? new ReportLogParameters { FileExtension = parameters.FileExtension, Date = parameters.Date, TimeZoneId = parameters.TimeZoneId }
            : null
    };
}
