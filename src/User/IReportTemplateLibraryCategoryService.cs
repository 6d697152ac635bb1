/*
 * Matches IReportTemplateLibraryCategoryRepository member for member, so the service layer exposes
 * the same category get, list, save and delete.
 */
using System.Threading.Tasks;

namespace Lordetro.Em2s.Application.Reporting.User;

public interface IReportTemplateLibraryCategoryService
{
    Task<ReportTemplateLibraryCategory> GetAsync(Guid categoryId, CancellationToken cancellationToken);

    Task<ICollection<ReportTemplateLibraryCategory>> GetAllAsync(CancellationToken cancellationToken);

    Task<ReportTemplateCategoryReference> SaveAsync(ReportTemplateLibraryCategoryCreationRequest request, CancellationToken cancellationToken);

    Task DeleteAsync(Guid categoryId, CancellationToken cancellationToken);
}
