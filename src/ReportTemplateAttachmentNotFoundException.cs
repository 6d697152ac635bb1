using System;

namespace Lordetro.Em2s.Application.Reporting;

/// <summary>
/// report template file was not found in the repository.
/// </summary>
public sealed class ReportTemplateAttachmentNotFoundException
        : Exception
{
    public ReportTemplateAttachmentNotFoundException()
    {
    }

    public ReportTemplateAttachmentNotFoundException(string message)
            : base(message)
    {
    }
}
