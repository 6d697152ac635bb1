namespace Lordetro.Em2s.Application.Reporting.User;

/// <summary>
/// A data filter a report can be rendered or published with; chosen by its identifier.
/// </summary>
public interface IReportDataFilter
{
    /// <summary>
    /// Gets the identifier of the filter, unique among the filters offered for one report.
    /// </summary>
    string Id { get; }
}
