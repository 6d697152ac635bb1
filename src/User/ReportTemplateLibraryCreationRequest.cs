/*
 * Carries what is needed to add a template file to the library: a required name, file name and
 * content, a non-empty category id, a description that defaults to empty, and a DataInLine flag.
 */
using System.ComponentModel.DataAnnotations;
using RallavikSystems.Em2s;

namespace Lordetro.Em2s.Application.Reporting.User;

public class ReportTemplateLibraryCreationRequest
{
    [Required] public required string Name { get; init; }
    public string Description { get; init; } = string.Empty;

    [GuidNotEmpty] public Guid CategoryId { get; init; }

    [Required] public required string FileName { get; init; }

    public bool DataInLine { get; init; }

    [Required] public required string Content { get; init; }
}
