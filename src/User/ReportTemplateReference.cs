/*
 * Holds only the id of a report template.
 */
namespace Lordetro.Em2s.Application.Reporting.User;

public class ReportTemplateReference
{
    public Guid Id { get; set; }
}
