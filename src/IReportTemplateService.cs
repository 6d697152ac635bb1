using System.Threading;
using System.Threading.Tasks;

namespace Lordetro.Em2s.Application.Reporting;

/// <summary>
/// Finds and removes report templates, addressed by attachment id, by the default template name or
/// by file name.
/// </summary>
public interface IReportTemplateService
{
    /// <summary>
    /// Marks the template attachment for deletion; false for the default template name or a value
    /// that is not an attachment id.
    /// </summary>
    Task<bool> DeleteAsync(string templateId, CancellationToken cancellationToken);

    /// <summary>
    /// Makes sure the template storage exists and returns the number of templates it holds.
    /// </summary>
    Task<int> EnsureTemplateRepository(CancellationToken cancellationToken);

    /// <summary>
    /// Returns the template file, or null when no template has that file name.
    /// </summary>
    Task<ReportTemplateFile> FindTemplateFileAsync(string templateFileNameOrId, CancellationToken cancellationToken);

    /// <summary>
    /// Returns the template description, or null when no template has that file name.
    /// </summary>
    Task<ReportTemplate> FindTemplateAsync(string templateFileNameOrId, CancellationToken cancellationToken);
}
