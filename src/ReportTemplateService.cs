/*
 * Resolves report templates and their files from a string that may hold an attachment id, the
 * default template's file name or another file name, and deletes stored attachments by id. The
 * checks run in a fixed order. A string that parses as an attachment reference goes straight to
 * the repositories. The default template name is answered from the in-memory default provider. Any
 * other string falls back to a search by file name that takes the first match. Lookups that find
 * nothing return null instead of throwing.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using RallavikSystems.Em2s;
using RallavikSystems.Em2s.Authorization;
using RallavikSystems.Em2s.Resource;
using Lordetro.Em2s.Security.Authorization.Core.Values;

namespace Lordetro.Em2s.Application.Reporting;
internal sealed class ReportTemplateService : IReportTemplateService
{
    private readonly IDefaultReportTemplateFileProvider defaultTemplateFileProvider;
    private readonly IReportTemplateFileExtensionProvider extensionProvider;
    private readonly ILogger<ReportTemplateService> logger;
    private readonly IReportTemplateRepository templateRepository;
    private readonly IReportAttachmentRepository attachmentRepository;
    private readonly IAuthorizationManager authorizationManager;
    private readonly IResourceLocalizationProvider resourceLocalizationProvider;

    public ReportTemplateService(IReportTemplateRepository templateRepository, IReportAttachmentRepository attachmentRepository,
                                 IReportTemplateFileExtensionProvider extensionProvider, IDefaultReportTemplateFileProvider defaultTemplateFileProvider,
                                 IAuthorizationManager authorizationManager, IResourceLocalizationProvider resourceLocalizationProvider,
                                 ILogger<ReportTemplateService> logger)
    {
        this.templateRepository = templateRepository;
        this.attachmentRepository = attachmentRepository;
        this.extensionProvider = extensionProvider;
        this.defaultTemplateFileProvider = defaultTemplateFileProvider;
        this.authorizationManager = authorizationManager;
        this.resourceLocalizationProvider = resourceLocalizationProvider;
        this.logger = logger;
    }

    /// <inheritdoc />
    public Task<bool> DeleteAsync(string templateId, CancellationToken cancellationToken)
    {
        // Returns false without calling the repository when the string is not an attachment
        // reference or is the default template's name. The default name is served by the default
        // provider, not by the attachment repository.
        if (!ValidationHelper.IsValid(templateId, CommonValidities.AttachmentReference, out Guid guidValue) ||
            templateId.Equals(ReportConstants.DefaultReportTemplateFileName))
            return Task.FromResult(false);

        // The repository's own true or false result is passed through unchanged.
        return attachmentRepository.DeleteAsync(guidValue, cancellationToken);
    }

    /// <inheritdoc />
    public Task<int> EnsureTemplateRepository(CancellationToken cancellationToken)
    {
        return templateRepository.EnsurePresenceAsync(cancellationToken);
    }

    /// <inheritdoc />
    public async Task<ReportTemplateFile> FindTemplateFileAsync(string templateFileNameOrId, CancellationToken cancellationToken)
    {
        // The id check comes first, so a string that parses as an attachment reference never
        // reaches the default-name or file-name branches.
        if (ValidationHelper.IsValid(templateFileNameOrId, CommonValidities.AttachmentReference, out Guid fileId))
            return await attachmentRepository.DownloadFileAsync(fileId, cancellationToken);

        // The default file is built in memory and carries Guid.Empty as its template id.
        if (templateFileNameOrId.Equals(ReportConstants.DefaultReportTemplateFileName)) return defaultTemplateFileProvider.GetDefaultTemplateFile();

        // search the template file by name. This is a simple implementation which takes the first file with the comparable name -> only to cover legacy use cases
        var templates = await templateRepository.FindByFileNameAsync(templateFileNameOrId, cancellationToken);
        // When several templates share the name, only the first in the repository's order is used.
        var template = templates.FirstOrDefault();
        // The file is downloaded by the found template's id, not by its name.
        if (template != null)
            return await attachmentRepository.DownloadFileAsync(template.TemplateId, cancellationToken);

        // template not found
        logger.LogInformation("Template file {TemplateFile} not found in database", templateFileNameOrId);

        // Null is the not-found result, and callers must check for it.
        return null;
    }

    /// <inheritdoc />
    public async Task<ReportTemplate> FindTemplateAsync(string templateFileNameOrId, CancellationToken cancellationToken)
    {
        // The given id is a uuid
        if (ValidationHelper.IsValid(templateFileNameOrId, CommonValidities.AttachmentReference, out Guid templateId))
        {
            // The repository result is returned as is, including whatever it yields for an unknown
            // id.
            return await templateRepository.GetAsync(templateId, cancellationToken);
        }

        if (templateFileNameOrId.Equals(ReportConstants.DefaultReportTemplateFileName))
        {
            var file = defaultTemplateFileProvider.GetDefaultTemplateFile();
            // Builds the template record from the default file. ByteCount is the length of its
            // in-memory content, and DataInLine keeps its default of false.
            return new ReportTemplate
                   {
                       FileName = file.FileName,
                       ByteCount = file.Content.Length,
                       FileFormat = file.FileFormat,
                       TemplateId = file.TemplateId
                   };
        }

        // search the template by name. This is a simple implementation which takes the first template with the comparable name -> only to cover legacy use cases
        var templates = await templateRepository.FindByFileNameAsync(templateFileNameOrId, cancellationToken);

        // Null when no template has that file name.
        return templates.FirstOrDefault();
    }
}
