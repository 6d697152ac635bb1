/*
 * A ReportDataSource subclass that adds no state or behavior.
 */
namespace Lordetro.Em2s.Application.Reporting.User;

public class DefaultReportDataSource : ReportDataSource
{
    #region Constructors

    public DefaultReportDataSource()
    {
    }

    #endregion
}
