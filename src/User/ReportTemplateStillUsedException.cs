/*
 * Exception for a report template still in use; it always carries a message.
 */
namespace Lordetro.Em2s.Application.Reporting.User;

public sealed class ReportTemplateStillUsedException : Exception
{
    public ReportTemplateStillUsedException(string message) : base(message)
    {
    }
}
