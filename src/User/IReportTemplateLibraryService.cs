/*
 * Service contract matching IReportTemplateLibraryRepository member for member. It covers entry
 * and file reads, listing, two ways to create an entry, and deletion.
 */
using System.Threading.Tasks;

namespace Lordetro.Em2s.Application.Reporting.User;

public interface IReportTemplateLibraryService
{
    Task<ReportTemplateLibrary> GetAsync(Guid templateId, CancellationToken cancellationToken);

    Task<ICollection<ReportTemplateLibrary>> GetAllAsync(CancellationToken cancellationToken);

    Task<ReportTemplateFile> GetFileAsync(Guid templateId, CancellationToken cancellationToken);

    /// <summary>
    /// Needs the id of an existing template as well as the request, unlike SaveAsync.
    /// </summary>
    Task<ReportTemplateLibraryReference> SaveFromTemplateAsync(Guid existingTemplateId, ReportTemplateLibraryCreationFromTemplateRequest request, CancellationToken cancellationToken);

    Task<ReportTemplateLibraryReference> SaveAsync(ReportTemplateLibraryCreationRequest request, CancellationToken cancellationToken);

    Task DeleteAsync(Guid templateId, CancellationToken cancellationToken);
}
