using RallavikSystems.Em2s;

namespace Lordetro.Em2s.Application.Reporting.User;

/// <summary>
/// Library entry of report template
/// </summary>
public class ReportTemplateLibrary
{
    /// <summary>
    /// Identifier of the template
    /// </summary>
    public required Guid TemplateId { get; init; }

    /// <summary>
    /// Name of the template
    /// </summary>
    public required string Name { get; init; }

    /// <summary>
    /// Description of the template
    /// </summary>
    public string? Description { get; set; }

    /// <summary>
    /// Category of this template
    /// </summary>
    public required ReportTemplateLibraryCategory Category { get; init; }

    /// <summary>
    /// Underlying report template
    /// </summary>
    public required ReportTemplate Template { get; init; }
}
