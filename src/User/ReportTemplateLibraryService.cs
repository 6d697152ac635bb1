/*
 * Serves the report template library by checking arguments and delegating every operation to the
 * library repository. Template ids pass IsValidId and requests pass IsNotNull before the
 * repository is called, and listing has no checks. Entries can be added either from a request
 * carrying file content or from an existing template.
 */
using RallavikSystems.Em2s;

namespace Lordetro.Em2s.Application.Reporting.User;

internal class ReportTemplateLibraryService : IReportTemplateLibraryService
{
    private readonly IReportTemplateLibraryRepository templateLibraryRepository;

    public ReportTemplateLibraryService(IReportTemplateLibraryRepository templateLibraryRepository)
    {
        this.templateLibraryRepository = templateLibraryRepository;
    }

    public Task<ReportTemplateLibrary> GetAsync(Guid templateId, CancellationToken cancellationToken)
    {
        templateId.IsValidId(nameof(templateId));

        return this.templateLibraryRepository.GetAsync(templateId, cancellationToken);
    }

    public Task<ICollection<ReportTemplateLibrary>> GetAllAsync(CancellationToken cancellationToken)
    {
        return this.templateLibraryRepository.GetAllAsync(cancellationToken);
    }

    /// <summary>
    /// Returns the template's file, which is separate from the entry data that GetAsync returns.
    /// </summary>
    public Task<ReportTemplateFile> GetFileAsync(Guid templateId, CancellationToken cancellationToken)
    {
        templateId.IsValidId(nameof(templateId));

        return this.templateLibraryRepository.GetFileAsync(templateId, cancellationToken);
    }

    /// <summary>
    /// The existing template id is passed on as given; only the request is checked here.
    /// </summary>
    public Task<ReportTemplateLibraryReference> SaveFromTemplateAsync(Guid existingTemplateId, ReportTemplateLibraryCreationFromTemplateRequest request, CancellationToken cancellationToken)
    {
        request.IsNotNull(nameof(request));

        return this.templateLibraryRepository.SaveFromTemplateAsync(existingTemplateId, request, cancellationToken);
    }

    /// <summary>
    /// Saving returns a reference that holds only the new entry's id.
    /// </summary>
    public Task<ReportTemplateLibraryReference> SaveAsync(ReportTemplateLibraryCreationRequest request, CancellationToken cancellationToken)
    {
        request.IsNotNull(nameof(request));

        return this.templateLibraryRepository.SaveAsync(request, cancellationToken);
    }

    public Task DeleteAsync(Guid templateId, CancellationToken cancellationToken)
    {
        templateId.IsValidId(nameof(templateId));

        return this.templateLibraryRepository.DeleteAsync(templateId, cancellationToken);
    }
}
