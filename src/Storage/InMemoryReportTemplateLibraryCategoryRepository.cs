/*
 * Keeps template library categories in the shared store's Categories dictionary and takes the
 * store's Sync lock around each access. Reads return copies made by InMemoryReportingStore.Copy.
 * Unknown ids go through GetCategory, which throws ReportTemplateCategoryNotFoundException.
 * Deletion checks the library entries under the same lock, so a category still referenced by an
 * entry is kept.
 */
namespace Lordetro.Em2s.Application.Reporting.Storage;

/// <summary>
/// In-memory template library categories.
/// </summary>
internal sealed class InMemoryReportTemplateLibraryCategoryRepository : IReportTemplateLibraryCategoryRepository
{
    private readonly InMemoryReportingStore store;

    public InMemoryReportTemplateLibraryCategoryRepository(InMemoryReportingStore store)
    {
        this.store = store;
    }

    public Task<ReportTemplateLibraryCategory> GetAsync(Guid categoryId, CancellationToken cancellationToken)
    {
        lock (this.store.Sync)
        {
            return Task.FromResult(InMemoryReportingStore.Copy(this.GetCategory(categoryId)));
        }
    }

    /// <summary>
    /// Ordered by name.
    /// </summary>
    public Task<ICollection<ReportTemplateLibraryCategory>> GetAllAsync(CancellationToken cancellationToken)
    {
        lock (this.store.Sync)
        {
            // The comparison is culture-sensitive and ignores case, so "alpha" sorts before
            // "Beta"; the exact order follows the current culture.
            ICollection<ReportTemplateLibraryCategory> categories = this.store.Categories.Values
                .OrderBy(c => c.Name, StringComparer.CurrentCultureIgnoreCase)
                .Select(InMemoryReportingStore.Copy)
                .ToList();
            return Task.FromResult(categories);
        }
    }

    public Task<ReportTemplateCategoryReference> SaveAsync(ReportTemplateLibraryCategoryCreationRequest request, CancellationToken cancellationToken)
    {
        // Built outside the lock because only the dictionary insert needs it.
        var category = new ReportTemplateLibraryCategory { CategoryId = Guid.NewGuid(), Name = request.Name, Description = request.Description };

        lock (this.store.Sync)
        {
            // Keyed by a new Guid, and names are not checked, so two categories may share a name.
            this.store.Categories.Add(category.CategoryId, category);
        }

        // Returns the reference from ToModel, not the stored category.
        return Task.FromResult(category.ToModel());
    }

    /// <summary>
    /// A category that a library template still uses throws <see cref="ReportTemplateCategoryStillUsedException"/>.
    /// </summary>
    public Task DeleteAsync(Guid categoryId, CancellationToken cancellationToken)
    {
        lock (this.store.Sync)
        {
            // An unknown id throws not-found before the usage check runs.
            _ = this.GetCategory(categoryId);
            // Scans every library entry on each delete.
            if (this.store.LibraryEntries.Values.Any(e => e.CategoryId == categoryId))
            {
                throw new ReportTemplateCategoryStillUsedException($"The template category '{categoryId}' is still used by a library template.");
            }

            this.store.Categories.Remove(categoryId);
            return Task.CompletedTask;
        }
    }

    /// <summary>
    /// Callers hold the lock when they call this.
    /// </summary>
    private ReportTemplateLibraryCategory GetCategory(Guid categoryId)
        => this.store.Categories.TryGetValue(categoryId, out var category)
            ? category
            : throw new ReportTemplateCategoryNotFoundException($"The template category '{categoryId}' was not found.");
}
