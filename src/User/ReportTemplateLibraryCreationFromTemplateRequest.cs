/*
 * Carries the name, optional description and non-empty category id used when a library entry is
 * saved from an existing template.
 */
using System.ComponentModel.DataAnnotations;
using RallavikSystems.Em2s;

namespace Lordetro.Em2s.Application.Reporting.User;

public class ReportTemplateLibraryCreationFromTemplateRequest
{
    [Required] public required string Name { get; init; }
    public string? Description { get; init; }

    [GuidNotEmpty] public Guid CategoryId { get; init; }
}
