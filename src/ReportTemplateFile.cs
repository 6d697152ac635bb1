/*
 * Carries one template file's id, name, format and raw content bytes together.
 */
using System;

namespace Lordetro.Em2s.Application.Reporting;
public class ReportTemplateFile
{
    public Guid TemplateId { get; set; }

    public string FileName { get; init; }

    public ReportTemplateFormat FileFormat { get; set; }

    public byte[] Content { get; init; }
}
