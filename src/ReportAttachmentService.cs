/*
 * Checks each argument and then passes the call to the attachment repository. Ids go through the
 * id check, file name and content through the blank-string check, and the purge cut-off through
 * the UTC check. Content is decoded from Base64 before it is saved. The class keeps no state
 * beyond the repository reference. Each method returns the repository's task as is, without
 * awaiting it.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using RallavikSystems.Em2s;

namespace Lordetro.Em2s.Application.Reporting;

internal class ReportAttachmentService
        : IReportAttachmentService
{
    private readonly IReportAttachmentRepository attachmentRepository;

    public ReportAttachmentService(IReportAttachmentRepository attachmentRepository)
    {
        this.attachmentRepository = attachmentRepository;
    }

    /// <inheritdoc />
    public Task DeleteAsync(Guid templateId, CancellationToken cancellationToken)
    {
        // These methods are not async, so anything the checks throw comes straight from the call
        // rather than through the returned task.
        ValidationHelper.IsValidId(templateId, nameof(templateId));

        return attachmentRepository.DeleteAsync(templateId, cancellationToken);
    }

    /// <inheritdoc />
    public Task<ReportTemplateAttachment> GetAsync(Guid templateId, CancellationToken cancellationToken)
    {
        ValidationHelper.IsValidId(templateId, nameof(templateId));

        return attachmentRepository.GetAsync(templateId, cancellationToken);
    }

    /// <inheritdoc />
    public Task<ReportTemplateFile> DownloadFileAsync(Guid templateId, CancellationToken cancellationToken)
    {
        ValidationHelper.IsValidId(templateId, nameof(templateId));

        return attachmentRepository.DownloadFileAsync(templateId, cancellationToken);
    }

    /// <inheritdoc />
    public Task<ReportTemplateReference> SaveAsync(string fileName, string content, CancellationToken cancellationToken)
    {
        ValidationHelper.IsNotNullOrWhiteSpace(fileName, nameof(fileName));
        ValidationHelper.IsNotNullOrWhiteSpace(content, nameof(content));

        // The content string is read as Base64 text and stored as the decoded bytes. For example,
        // "AQID" becomes the bytes 1, 2, 3. Text that is not valid Base64 makes
        // Convert.FromBase64String throw FormatException before the repository is reached.
        var contentAsArray = Convert.FromBase64String(content);

        return attachmentRepository.SaveAsync(fileName, contentAsArray, cancellationToken);
    }

    /// <inheritdoc />
    public Task<int> PurgeAsync(DateTime retentionTime, CancellationToken cancellationToken)
    {
        ValidationHelper.IsUtcDateTime(retentionTime, nameof(retentionTime));

        return attachmentRepository.PurgeAsync(retentionTime, cancellationToken);
    }
}
