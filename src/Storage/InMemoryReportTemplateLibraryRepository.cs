/*
 * Manages library templates, each stored as two records under one new Guid: a StoredTemplateFile
 * in Templates and a StoredLibraryEntry in LibraryEntries. Both save paths build the file record
 * and hand it to Add, which checks the category and inserts both records. Reads build new objects
 * through ToLibrary or ToFile. Deletion is refused while any report's request names the template;
 * otherwise both records are removed together. All access to the store happens under its Sync
 * lock.
 */
namespace Lordetro.Em2s.Application.Reporting.Storage;

/// <summary>
/// In-memory template library. Each library template owns its own template file, kept under the
/// same id, so deleting the entry removes the file too.
/// </summary>
internal sealed class InMemoryReportTemplateLibraryRepository : IReportTemplateLibraryRepository
{
    private readonly InMemoryReportingStore store;
    /// <summary>
    /// Maps a file name to a ReportTemplateFormat when the template is uploaded.
    /// </summary>
    private readonly IReportTemplateFileExtensionProvider extensionProvider;

    public InMemoryReportTemplateLibraryRepository(InMemoryReportingStore store, IReportTemplateFileExtensionProvider extensionProvider)
    {
        this.store = store;
        this.extensionProvider = extensionProvider;
    }

    public Task<ReportTemplateLibrary> GetAsync(Guid templateId, CancellationToken cancellationToken)
    {
        lock (this.store.Sync)
        {
            // GetEntry throws ReportTemplateNotFoundException for an unknown id.
            return Task.FromResult(this.store.ToLibrary(this.GetEntry(templateId)));
        }
    }

    /// <summary>
    /// Ordered by name.
    /// </summary>
    public Task<ICollection<ReportTemplateLibrary>> GetAllAsync(CancellationToken cancellationToken)
    {
        lock (this.store.Sync)
        {
            // Sorted by name, culture-sensitive and ignoring case.
            ICollection<ReportTemplateLibrary> entries = this.store.LibraryEntries.Values
                .OrderBy(e => e.Name, StringComparer.CurrentCultureIgnoreCase)
                .Select(this.store.ToLibrary)
                .ToList();
            return Task.FromResult(entries);
        }
    }

    public Task<ReportTemplateFile> GetFileAsync(Guid templateId, CancellationToken cancellationToken)
    {
        lock (this.store.Sync)
        {
            // ToFile clones the content bytes, so the caller can change the returned array without
            // touching the stored one.
            return Task.FromResult(this.store.Templates[this.GetEntry(templateId).TemplateId].ToFile());
        }
    }

    /// <summary>
    /// Copies the file of an existing template (an attachment or a library template) into a new
    /// library template.
    /// </summary>
    public Task<ReportTemplateLibraryReference> SaveFromTemplateAsync(Guid existingTemplateId, ReportTemplateLibraryCreationFromTemplateRequest request, CancellationToken cancellationToken)
    {
        lock (this.store.Sync)
        {
            // FindTemplate treats a file marked for deletion as absent, so such a file cannot be
            // copied.
            var existing = this.store.FindTemplate(existingTemplateId) ?? throw new ReportTemplateNotFoundException($"The template '{existingTemplateId}' was not found.");
            // The new file is given the source's byte array itself, not a copy; bytes handed out
            // later are cloned by ToFile.
            var template = new StoredTemplateFile
            {
                TemplateId = Guid.NewGuid(),
                FileName = existing.FileName,
                Content = existing.Content,
                FileFormat = existing.FileFormat,
                DataInLine = existing.DataInLine
            };

            // Add throws on an unknown category before inserting anything, so a failed save leaves
            // both dictionaries unchanged.
            return Task.FromResult(this.Add(template, request.Name, request.Description, request.CategoryId));
        }
    }

    /// <summary>
    /// The content arrives Base64-encoded; invalid Base64 throws <see cref="FormatException"/>
    /// before anything is saved.
    /// </summary>
    public Task<ReportTemplateLibraryReference> SaveAsync(ReportTemplateLibraryCreationRequest request, CancellationToken cancellationToken)
    {
        // The result of TryGetFileFormat is ignored, so an unrecognised extension leaves
        // fileFormat at its default value.
        _ = this.extensionProvider.TryGetFileFormat(request.FileName, out var fileFormat);
        // Decoding and building happen before the lock is taken, so a FormatException is thrown
        // without holding it.
        var template = new StoredTemplateFile
        {
            TemplateId = Guid.NewGuid(),
            FileName = request.FileName,
            Content = Convert.FromBase64String(request.Content),
            FileFormat = fileFormat,
            DataInLine = request.DataInLine
        };

        lock (this.store.Sync)
        {
            return Task.FromResult(this.Add(template, request.Name, request.Description, request.CategoryId));
        }
    }

    /// <summary>
    /// A library template that a report still uses throws <see cref="ReportTemplateStillUsedException"/>.
    /// </summary>
    public Task DeleteAsync(Guid templateId, CancellationToken cancellationToken)
    {
        lock (this.store.Sync)
        {
            // An unknown id throws not-found before the usage check.
            _ = this.GetEntry(templateId);
            // Scans every report's request for a LibraryTemplateId equal to this id.
            if (this.store.Reports.Values.Any(r => r.Request.LibraryTemplateId == templateId))
            {
                throw new ReportTemplateStillUsedException($"The library template '{templateId}' is still used by a report.");
            }

            this.store.LibraryEntries.Remove(templateId);
            // The file is removed outright rather than marked through DeletionMarkedUtc.
            this.store.Templates.Remove(templateId);
            return Task.CompletedTask;
        }
    }

    /// <summary>
    /// Call with the lock held; an unknown category throws <see cref="ReportTemplateCategoryNotFoundException"/>.
    /// </summary>
    private ReportTemplateLibraryReference Add(StoredTemplateFile template, string name, string? description, Guid categoryId)
    {
        // The category is checked before either insert, so a failure cannot leave only one of the
        // two records.
        if (!this.store.Categories.ContainsKey(categoryId))
        {
            throw new ReportTemplateCategoryNotFoundException($"The template category '{categoryId}' was not found.");
        }

        // Dictionary.Add throws on a duplicate key; each caller passes a new Guid.
        this.store.Templates.Add(template.TemplateId, template);
        this.store.LibraryEntries.Add(template.TemplateId, new StoredLibraryEntry(template.TemplateId, name, description, categoryId));

        return new ReportTemplateLibraryReference { Id = template.TemplateId };
    }

    /// <summary>
    /// Callers hold the lock when they call this.
    /// </summary>
    private StoredLibraryEntry GetEntry(Guid templateId)
        => this.store.LibraryEntries.TryGetValue(templateId, out var entry)
            ? entry
            : throw new ReportTemplateNotFoundException($"The library template '{templateId}' was not found.");
}
