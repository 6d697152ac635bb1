/*
 * Service-level report contract. It mirrors the repository's operations, adds a hierarchy name on
 * reads, and adds reparenting and history queries. Every method defaults its cancellation token
 * except the history query and the template download.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Lordetro.Em2s.Application.Reporting.User;

public interface IReportService
{
    Task DeleteAsync(Guid reportId, CancellationToken cancellationToken = default);
    /// <summary>
    /// The hierarchy name is an input here but not to the repository's GetAsync.
    /// </summary>
    Task<Report> GetAsync(string hierarchyName, Guid reportId, ReportQueryExpandType queryExpand, CancellationToken cancellationToken = default);
    /// <summary>
    /// Produces a ChangeParentReportResult for moving the report under newParentId within the named
    /// hierarchy.
    /// </summary>
    Task<ChangeParentReportResult> GetByChangingParentAsync(string hierarchyName, Guid newParentId, Guid reportId, CancellationToken cancellationToken = default);
    /// <summary>
    /// Either date bound may be null; results are paged by skip and take.
    /// </summary>
    Task<ICollection<ReportHistoryEntry>> GetReportHistoryEntriesByDateDescAsync(Guid reportId, DateTime? fromDate, DateTime? toDate, int skip, int take, CancellationToken cancellationToken);
    Task<ReportsChunk> ListReport(string hierarchyName, Guid parentId, int skip, int take, ReportQueryRecursionOption queryRecursionOption, ReportQueryExpandType queryExpand, ReportQueryFilter queryFilter, CancellationToken cancellationToken = default);
    Task<ReportTemplateFile> DownloadTemplateFileAsync(Guid templateId, CancellationToken cancellationToken);
    Task<ReportReference> SaveAsync(ReportCreationRequest request, string userId, CancellationToken cancellationToken = default);
    Task<ReportReference> UpdateAsync(Guid reportId, ReportCreationRequest request, string userId, CancellationToken cancellationToken = default);
    Task<ReportReference> CloneAsync(Guid reportId, string userId, CancellationToken cancellationToken = default);
}
