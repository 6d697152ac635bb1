namespace Lordetro.Em2s.Application.Reporting;

/// <summary>
/// Defines a report template.
/// </summary>
public class ReportTemplate : ReportTemplateAttachment
{
    /// <summary>
    /// Gets a value indicating whether the report requires data calculation.
    /// </summary>
    public bool DataInLine { get; init; }
}
