/*
 * Stores library report templates. It reads entries or their files by template id, lists all
 * entries, creates entries from a request or from an existing template, and deletes by id.
 */
using System.Threading.Tasks;

namespace Lordetro.Em2s.Application.Reporting.User;

public interface IReportTemplateLibraryRepository
{
    Task<ReportTemplateLibrary> GetAsync(Guid templateId, CancellationToken cancellationToken);

    Task<ICollection<ReportTemplateLibrary>> GetAllAsync(CancellationToken cancellationToken);

    /// <summary>
    /// Returns the template file, apart from the ReportTemplateLibrary entry that GetAsync returns.
    /// </summary>
    Task<ReportTemplateFile> GetFileAsync(Guid templateId, CancellationToken cancellationToken);

    /// <summary>
    /// Builds a library entry from an existing template id plus a request, whereas SaveAsync takes
    /// only a creation request.
    /// </summary>
    Task<ReportTemplateLibraryReference> SaveFromTemplateAsync(Guid existingTemplateId, ReportTemplateLibraryCreationFromTemplateRequest request, CancellationToken cancellationToken);

    Task<ReportTemplateLibraryReference> SaveAsync(ReportTemplateLibraryCreationRequest request, CancellationToken cancellationToken);

    Task DeleteAsync(Guid templateId, CancellationToken cancellationToken);
}
