/*
 * Reporting-specific exception with the standard constructors for no message, a message, or a
 * message with an inner cause.
 */
namespace Lordetro.Em2s.Application.Reporting;

public class ReportException : Exception
{
    public ReportException()
    {
    }

    public ReportException(string message)
        : base(message)
    {
    }

    public ReportException(string message, Exception inner)
        : base(message, inner)
    {
    }
}
