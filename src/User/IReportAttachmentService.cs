/*
 * Service contract for report template attachments: lookup, file download, save, delete and
 * retention-based purge.
 */
namespace Lordetro.Em2s.Application.Reporting.User;

public interface IReportAttachmentService
{
    Task<ReportTemplateAttachment> GetAsync(Guid templateId, CancellationToken cancellationToken);

    Task<ReportTemplateFile> DownloadFileAsync(Guid templateId, CancellationToken cancellationToken);

    /// <summary>
    /// Content arrives as a string here, while the repository's SaveAsync takes a byte array.
    /// </summary>
    Task<ReportTemplateReference> SaveAsync(string fileName, string content, CancellationToken cancellationToken);

    /// <summary>
    /// Returns no bool, unlike IReportAttachmentRepository.DeleteAsync.
    /// </summary>
    Task DeleteAsync(Guid templateId, CancellationToken cancellationToken);

    Task<int> PurgeAsync(DateTime retentionTime, CancellationToken cancellationToken);
}
