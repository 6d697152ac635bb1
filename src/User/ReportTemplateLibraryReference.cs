/*
 * Holds the id of a library entry returned by a save.
 */
namespace Lordetro.Em2s.Application.Reporting.User;

public class ReportTemplateLibraryReference
{
    public Guid Id { get; set; }
}
