namespace Lordetro.Em2s.Application.Reporting.Storage;

/// <summary>
/// In-memory view of the stored template files as report templates.
/// </summary>
internal sealed class InMemoryReportTemplateRepository : IReportTemplateRepository
{
    private readonly InMemoryReportingStore store;

    public InMemoryReportTemplateRepository(InMemoryReportingStore store)
    {
        this.store = store;
    }

    public Task<ReportTemplate> GetAsync(Guid templateId, CancellationToken cancellationToken)
    {
        lock (this.store.Sync)
        {
            var template = this.store.FindTemplate(templateId) ?? throw new ReportTemplateNotFoundException($"The template '{templateId}' was not found.");
            return Task.FromResult(template.ToTemplate());
        }
    }

    /// <summary>
    /// File names are compared case-insensitively; templates marked for deletion are left out.
    /// </summary>
    public Task<IReadOnlyCollection<ReportTemplate>> FindByFileNameAsync(string fileName, CancellationToken cancellationToken)
    {
        lock (this.store.Sync)
        {
            IReadOnlyCollection<ReportTemplate> templates = this.store.Templates.Values
                .Where(t => t.DeletionMarkedUtc is null && string.Equals(t.FileName, fileName, StringComparison.OrdinalIgnoreCase))
                .Select(t => t.ToTemplate())
                .ToList();
            return Task.FromResult(templates);
        }
    }

    /// <summary>
    /// The in-memory storage always exists; returns the number of templates not marked for deletion.
    /// </summary>
    public Task<int> EnsurePresenceAsync(CancellationToken cancellationToken)
    {
        lock (this.store.Sync)
        {
            return Task.FromResult(this.store.Templates.Values.Count(t => t.DeletionMarkedUtc is null));
        }
    }
}
