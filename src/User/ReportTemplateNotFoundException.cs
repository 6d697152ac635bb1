/*
 * Exception type for a report template that cannot be found; it carries at most a message.
 */
namespace Lordetro.Em2s.Application.Reporting.User;

public sealed class ReportTemplateNotFoundException : Exception
{
    public ReportTemplateNotFoundException()
    {
    }

    public ReportTemplateNotFoundException(string message) : base(message)
    {
    }
}
