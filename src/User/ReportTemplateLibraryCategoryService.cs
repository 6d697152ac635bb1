/*
 * Exposes report template library categories by checking arguments and then delegating to the
 * category repository. Calls that take an id check it with IsValidId, and a save checks its
 * request with IsNotNull, before any repository call. Listing has no checks.
 */
using RallavikSystems.Em2s;

namespace Lordetro.Em2s.Application.Reporting.User;

internal class ReportTemplateLibraryCategoryService : IReportTemplateLibraryCategoryService
{
    private readonly IReportTemplateLibraryCategoryRepository templateLibraryCategoryRepository;

    public ReportTemplateLibraryCategoryService(IReportTemplateLibraryCategoryRepository templateLibraryCategoryRepository)
    {
        this.templateLibraryCategoryRepository = templateLibraryCategoryRepository;
    }

    public Task<ReportTemplateLibraryCategory> GetAsync(Guid categoryId, CancellationToken cancellationToken)
    {
        categoryId.IsValidId(nameof(categoryId));

        return this.templateLibraryCategoryRepository.GetAsync(categoryId, cancellationToken);
    }

    public Task<ICollection<ReportTemplateLibraryCategory>> GetAllAsync(CancellationToken cancellationToken)
    {
        return this.templateLibraryCategoryRepository.GetAllAsync(cancellationToken);
    }

    public Task<ReportTemplateCategoryReference> SaveAsync(ReportTemplateLibraryCategoryCreationRequest request, CancellationToken cancellationToken)
    {
        request.IsNotNull(nameof(request));

        // Saving returns a category reference built by the repository, not the saved category.
        return this.templateLibraryCategoryRepository.SaveAsync(request, cancellationToken);
    }

    public Task DeleteAsync(Guid categoryId, CancellationToken cancellationToken)
    {
        // The id check runs first, so the repository sees the id only after IsValidId has run.
        categoryId.IsValidId(nameof(categoryId));

        return this.templateLibraryCategoryRepository.DeleteAsync(categoryId, cancellationToken);
    }
}
