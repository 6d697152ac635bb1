using System;

namespace Lordetro.Em2s.Application.Reporting;

/// <summary>
/// Defines an attachment for a report template.
/// </summary>
public class ReportTemplateAttachment
{
    /// <summary>
    /// Gets or sets the unique identifier of the report template.
    /// </summary>
    public Guid TemplateId { get; set; }

    /// <summary>
    /// Gets the name of the file associated with the report template file.
    /// </summary>
    public string FileName { get; init; }

    /// <summary>
    /// Gets or sets the number of bytes for the template attachment.
    /// </summary>
    public int ByteCount { get; set; }

    /// <summary>
    /// Gets or sets the format of the report template file.
    /// </summary>
    public ReportTemplateFormat FileFormat { get; set; }
}
