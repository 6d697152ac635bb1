/*
 * A ReportException subtype with no members, so it can be caught on its own.
 */
namespace Lordetro.Em2s.Application.Reporting.User;
public class ReportTypeNotFoundException
        : ReportException
{
}
