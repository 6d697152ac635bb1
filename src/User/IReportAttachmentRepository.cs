/*
 * Declares the storage contract for report template attachments: lookup by template id, file
 * download, saving raw bytes under a file name, deletion and retention-based purging.
 */
using System.Threading.Tasks;
using RallavikSystems.Em2s;

namespace Lordetro.Em2s.Application.Reporting.User;

public interface IReportAttachmentRepository
{
    Task<ReportTemplateAttachment> GetAsync(Guid templateId, CancellationToken cancellationToken);

    Task<ReportTemplateFile> DownloadFileAsync(Guid templateId, CancellationToken cancellationToken);

    Task<ReportTemplateReference> SaveAsync(string fileName, byte[] content, CancellationToken cancellationToken);

    /// <summary>
    /// Reports the deletion outcome as a bool, unlike the service contract's DeleteAsync.
    /// </summary>
    Task<bool> DeleteAsync(Guid templateId, CancellationToken cancellationToken);

    Task<int> PurgeAsync(DateTime retentionTime, CancellationToken cancellationToken);
}
