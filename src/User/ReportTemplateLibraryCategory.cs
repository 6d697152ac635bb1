using System.ComponentModel.DataAnnotations;
using Lordetro.Em2s.Application.Reporting.User;
using RallavikSystems.Em2s;


namespace Lordetro.Em2s.Application.Reporting.User;

/// <summary>
/// Category of report template, related to a certain entity type
/// </summary>
public class ReportTemplateLibraryCategory
{
    /// <summary>
    /// Identifier of this category
    /// </summary>
    public Guid CategoryId { get; set; }

    /// <summary>
    /// Name of this category
    /// </summary>
    public required string Name { get; init; }

    /// <summary>
    /// Description of this template category
    /// </summary>
    public string? Description { get; set; }
}

/// <summary>
/// Request to create a template category; only the name is required, and the description defaults
/// to an empty string rather than null.
/// </summary>
public class ReportTemplateLibraryCategoryCreationRequest
{
    [Required] public required string Name { get; init; }
    public string Description { get; init; } = string.Empty;
}
