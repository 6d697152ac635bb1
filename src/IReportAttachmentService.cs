using System;
using System.Threading;
using System.Threading.Tasks;

namespace Lordetro.Em2s.Application.Reporting;

/// <summary>
/// Defines a service to manage report template attachments.
/// </summary>
public interface IReportAttachmentService
{
    /// <summary>
    /// Marks an existing attachment for deletion, causing it to be removed from the system during cleanup operations.
    /// </summary>
    /// <param name="templateId">The unique identifier of the attachment to be deleted. Cannot be the default GUID.</param>
    /// <param name="cancellationToken">A token that can be used to request cancellation of the asynchronous operation.</param>
    /// <returns>A task that represents the asynchronous operation.</returns>
    Task DeleteAsync(Guid templateId, CancellationToken cancellationToken);

    /// <summary>
    /// Asynchronously retrieves information about a report template attachment by its unique identifier.
    /// </summary>
    /// <param name="templateId">The unique identifier of the report template to retrieve. Cannot be the empty GUID.</param>
    /// <param name="cancellationToken">A token that can be used to request cancellation of the asynchronous operation.</param>
    /// <returns>A task that represents the asynchronous operation. The task result contains the report template information
    /// for the specified identifier.</returns>
    Task<ReportTemplateAttachment> GetAsync(Guid templateId, CancellationToken cancellationToken);

    /// <summary>
    /// Downloads the file associated with the specified report template identifier.
    /// </summary>
    /// <param name="templateId">The unique identifier of the report template attachment to download. Cannot be the empty GUID.</param>
    /// <param name="cancellationToken">A token that can be used to request cancellation of the asynchronous operation.</param>
    /// <returns>A task that represents the asynchronous operation. The task result contains a <see cref="ReportTemplateFile"/>
    /// representing the downloaded file.</returns>
    Task<ReportTemplateFile> DownloadFileAsync(Guid templateId, CancellationToken cancellationToken);

    /// <summary>
    /// Asynchronously saves the specified content to a file with the given file name.
    /// </summary>
    /// <param name="fileName">The name of the report template file to save. Cannot be null.</param>
    /// <param name="content">The text content to write to the file. Cannot be null.</param>
    /// <param name="cancellationToken">A token that can be used to request cancellation of the asynchronous operation.</param>
    /// <returns>A task that represents the asynchronous save operation. The result contains the saved template reference.</returns>
    Task<ReportTemplateReference> SaveAsync(string fileName, string content, CancellationToken cancellationToken);

    /// <summary>
    /// Purges data from the repository based on a specified retention time.
    /// </summary>
    /// <param name="retentionTime">The UTC date and time used to determine which data should be retained. Data older than this value is eligible
    /// for removal. Must be a UTC value.</param>
    /// <param name="cancellationToken">A token that can be used to request cancellation of the asynchronous operation.</param>
    /// <returns>A task that represents the asynchronous operation. The result contains the number of items that were purged.</returns>
    Task<int> PurgeAsync(DateTime retentionTime, CancellationToken cancellationToken);
}
