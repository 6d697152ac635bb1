namespace Lordetro.Em2s.Application.Reporting.Storage;

/// <summary>
/// The data behind the in-memory report repositories. Reports refer to template files and library
/// entries, library entries to categories and subscriptions to reports, so they are kept together
/// and every read or change holds the one <see cref="Sync"/> lock. Nothing kept here is handed out:
/// the repositories give new objects built from it.
/// </summary>
internal sealed class InMemoryReportingStore
{
    public object Sync { get; } = new();

    /// <summary>
    /// Template files by id: the template attachments, including the files of library templates.
    /// </summary>
    public Dictionary<Guid, StoredTemplateFile> Templates { get; } = [];

    /// <summary>
    /// Library templates by template id; each one's file is in <see cref="Templates"/> under the same id.
    /// </summary>
    public Dictionary<Guid, StoredLibraryEntry> LibraryEntries { get; } = [];

    public Dictionary<Guid, ReportTemplateLibraryCategory> Categories { get; } = [];

    public Dictionary<Guid, StoredReport> Reports { get; } = [];

    public Dictionary<Guid, ReportSubscription> Subscriptions { get; } = [];

    /// <summary>
    /// Returns the template file with that id, or null when there is none or it is marked for
    /// deletion.
    /// </summary>
    public StoredTemplateFile? FindTemplate(Guid templateId)
        => this.Templates.TryGetValue(templateId, out var template) && template.DeletionMarkedUtc is null ? template : null;

    /// <summary>
    /// Builds a library entry as callers get it, with copies of its category and template.
    /// </summary>
    public ReportTemplateLibrary ToLibrary(StoredLibraryEntry entry)
    {
        return new ReportTemplateLibrary
        {
            TemplateId = entry.TemplateId,
            Name = entry.Name,
            Description = entry.Description,
            Category = Copy(this.Categories[entry.CategoryId]),
            Template = this.Templates[entry.TemplateId].ToTemplate()
        };
    }

    /// <summary>
    /// Returns a copy of the category, as callers get it.
    /// </summary>
    public static ReportTemplateLibraryCategory Copy(ReportTemplateLibraryCategory category)
        => new() { CategoryId = category.CategoryId, Name = category.Name, Description = category.Description };
}

/// <summary>
/// A stored template file; <see cref="DeletionMarkedUtc"/> is set when it is deleted, and the purge
/// removes it later.
/// </summary>
internal sealed class StoredTemplateFile
{
    public required Guid TemplateId { get; init; }

    public required string FileName { get; init; }

    public required byte[] Content { get; init; }

    public ReportTemplateFormat FileFormat { get; init; }

    public bool DataInLine { get; init; }

    public DateTime? DeletionMarkedUtc { get; set; }

    public ReportTemplateAttachment ToAttachment() => new()
    {
        TemplateId = this.TemplateId,
        FileName = this.FileName,
        ByteCount = this.Content.Length,
        FileFormat = this.FileFormat
    };

    public ReportTemplate ToTemplate() => new()
    {
        TemplateId = this.TemplateId,
        FileName = this.FileName,
        ByteCount = this.Content.Length,
        FileFormat = this.FileFormat,
        DataInLine = this.DataInLine
    };

    public ReportTemplateFile ToFile() => new()
    {
        TemplateId = this.TemplateId,
        FileName = this.FileName,
        FileFormat = this.FileFormat,
        Content = (byte[])this.Content.Clone()
    };
}

/// <summary>
/// A stored library template.
/// </summary>
internal sealed record StoredLibraryEntry(Guid TemplateId, string Name, string? Description, Guid CategoryId);

/// <summary>
/// A stored report: the creation request it was last saved from (kept as given, not copied), the
/// name (a clone's differs from its request's) and its bookkeeping.
/// </summary>
internal sealed record StoredReport(
    Guid Id,
    string Name,
    ReportCreationRequest Request,
    string CreatedBy,
    DateTime CreatedDate,
    string LastModifiedBy,
    DateTime LastModifiedDate,
    int VersionNumber);
