/*
 * Stores template library categories: get one by id, get all, save from a creation request
 * returning a reference, and delete by id.
 */
namespace Lordetro.Em2s.Application.Reporting.User;

public interface IReportTemplateLibraryCategoryRepository
{
    Task<ReportTemplateLibraryCategory> GetAsync(Guid categoryId, CancellationToken cancellationToken);

    Task<ICollection<ReportTemplateLibraryCategory>> GetAllAsync(CancellationToken cancellationToken);

    Task<ReportTemplateCategoryReference> SaveAsync(ReportTemplateLibraryCategoryCreationRequest request, CancellationToken cancellationToken);

    Task DeleteAsync(Guid categoryId, CancellationToken cancellationToken);
}
