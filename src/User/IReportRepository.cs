/*
 * Persists reports through get, list, save, update, clone, delete and template file download.
 * Writes take an account id, where IReportService's matching methods take a user id.
 */
namespace Lordetro.Em2s.Application.Reporting.User;

public interface IReportRepository
{
    Task DeleteAsync(Guid reportId, CancellationToken cancellationToken);

    /// <summary>
    /// queryExpand selects Minimal or All detail for the returned report.
    /// </summary>
    Task<Report> GetAsync(
        Guid reportId,
        ReportQueryExpandType queryExpand,
        CancellationToken cancellationToken);

    /// <summary>
    /// Lists reports under several parent ids at once, paged by skip and take and narrowed by the
    /// recursion option and filter. IReportService.ListReport instead takes a hierarchy name and a
    /// single parent id.
    /// </summary>
    Task<ReportsChunk> ListAsync(
        IEnumerable<Guid> parentIds,
        int skip,
        int take,
        ReportQueryRecursionOption queryRecursionOption,
        ReportQueryExpandType queryExpand,
        ReportQueryFilter queryFilter,
        CancellationToken cancellationToken);

    Task<ReportTemplateFile> DownloadTemplateFileAsync(Guid templateId, CancellationToken cancellationToken);

    Task<ReportReference> SaveAsync(ReportCreationRequest request, string accountId, CancellationToken cancellationToken);

    Task<ReportReference> UpdateAsync(
        Guid reportId,
        ReportCreationRequest request,
        string accountId,
        CancellationToken cancellationToken);

    Task<ReportReference> CloneAsync(Guid reportId, string accountId, CancellationToken cancellationToken);
}
