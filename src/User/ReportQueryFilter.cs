namespace Lordetro.Em2s.Application.Reporting.User;

/// <summary>
/// The entity that represents predefined queries sent to a data store for retrieving reports.
/// </summary>
public record ReportQueryFilter
{
    /// <summary>
    /// Gets the name of the report to be retrieved.
    /// </summary>
    public string ReportName { get; init; }

    /// <summary>
    /// Gets the list of report periods to match.
    /// </summary>
    public IReadOnlyCollection<string> ReportPeriodTypes { get; init; }

    /// <summary>
    /// Gets the identifier of the report type to match.
    /// </summary>
    public string ReportTypeId { get; init; }
}
