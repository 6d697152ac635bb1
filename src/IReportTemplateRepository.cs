using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Lordetro.Em2s.Application.Reporting;

/// <summary>
/// Storage of the report templates, the files stored as template attachments.
/// </summary>
public interface IReportTemplateRepository
{
    /// <summary>
    /// Throws <see cref="ReportTemplateNotFoundException"/> when no template has that id.
    /// </summary>
    Task<ReportTemplate> GetAsync(Guid templateId, CancellationToken cancellationToken);

    /// <summary>
    /// Returns the templates with that file name; empty when there is none.
    /// </summary>
    Task<IReadOnlyCollection<ReportTemplate>> FindByFileNameAsync(string fileName, CancellationToken cancellationToken);

    /// <summary>
    /// Creates the storage when it does not exist yet and returns the number of templates it holds.
    /// </summary>
    Task<int> EnsurePresenceAsync(CancellationToken cancellationToken);
}
