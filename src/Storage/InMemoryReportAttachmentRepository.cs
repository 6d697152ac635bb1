namespace Lordetro.Em2s.Application.Reporting.Storage;

/// <summary>
/// In-memory template attachments. A delete only marks the attachment, which is then no longer
/// found; the purge removes the marked ones.
/// </summary>
internal sealed class InMemoryReportAttachmentRepository : IReportAttachmentRepository
{
    private readonly InMemoryReportingStore store;
    private readonly IReportTemplateFileExtensionProvider extensionProvider;
    private readonly ITimeService timeService;

    public InMemoryReportAttachmentRepository(InMemoryReportingStore store, IReportTemplateFileExtensionProvider extensionProvider, ITimeService timeService)
    {
        this.store = store;
        this.extensionProvider = extensionProvider;
        this.timeService = timeService;
    }

    public Task<ReportTemplateAttachment> GetAsync(Guid templateId, CancellationToken cancellationToken)
    {
        lock (this.store.Sync)
        {
            return Task.FromResult(this.GetTemplate(templateId).ToAttachment());
        }
    }

    public Task<ReportTemplateFile> DownloadFileAsync(Guid templateId, CancellationToken cancellationToken)
    {
        lock (this.store.Sync)
        {
            return Task.FromResult(this.GetTemplate(templateId).ToFile());
        }
    }

    /// <summary>
    /// The format comes from the file name's extension; an unknown one gives None.
    /// </summary>
    public Task<ReportTemplateReference> SaveAsync(string fileName, byte[] content, CancellationToken cancellationToken)
    {
        _ = this.extensionProvider.TryGetFileFormat(fileName, out var fileFormat);
        var template = new StoredTemplateFile
        {
            TemplateId = Guid.NewGuid(),
            FileName = fileName,
            Content = (byte[])content.Clone(),
            FileFormat = fileFormat
        };

        lock (this.store.Sync)
        {
            this.store.Templates.Add(template.TemplateId, template);
        }

        return Task.FromResult(new ReportTemplateReference { Id = template.TemplateId });
    }

    /// <summary>
    /// Marks the attachment for deletion; false when there is none with that id or it is already
    /// marked. A template that a report or the library still uses throws
    /// <see cref="ReportTemplateStillUsedException"/>.
    /// </summary>
    public Task<bool> DeleteAsync(Guid templateId, CancellationToken cancellationToken)
    {
        lock (this.store.Sync)
        {
            var template = this.store.FindTemplate(templateId);
            if (template is null)
            {
                return Task.FromResult(false);
            }

            if (this.store.LibraryEntries.ContainsKey(templateId) || this.store.Reports.Values.Any(r => r.Request.Template?.TemplateId == templateId))
            {
                throw new ReportTemplateStillUsedException($"The template '{templateId}' is still used.");
            }

            template.DeletionMarkedUtc = this.timeService.GetCurrentUtcTime();
            return Task.FromResult(true);
        }
    }

    /// <summary>
    /// Removes the attachments marked for deletion before the retention time.
    /// </summary>
    public Task<int> PurgeAsync(DateTime retentionTime, CancellationToken cancellationToken)
    {
        lock (this.store.Sync)
        {
            var purged = this.store.Templates.Values
                .Where(t => t.DeletionMarkedUtc < retentionTime)
                .Select(t => t.TemplateId)
                .ToList();
            purged.ForEach(id => this.store.Templates.Remove(id));

            return Task.FromResult(purged.Count);
        }
    }

    private StoredTemplateFile GetTemplate(Guid templateId)
        => this.store.FindTemplate(templateId) ?? throw new ReportTemplateAttachmentNotFoundException($"The template attachment '{templateId}' was not found.");
}
