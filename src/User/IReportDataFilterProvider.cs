namespace Lordetro.Em2s.Application.Reporting.User;

/// <summary>
/// Offers data filters for reports; the host registers its implementations in the service container.
/// </summary>
public interface IReportDataFilterProvider
{
    /// <summary>
    /// Returns the filters this provider offers for the report of the query, empty when none.
    /// </summary>
    IEnumerable<IReportDataFilter> GetFilters(ReportDataFilterQuery query);
}
