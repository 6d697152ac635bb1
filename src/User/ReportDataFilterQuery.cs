namespace Lordetro.Em2s.Application.Reporting.User;

/// <summary>
/// The report whose data filters are asked for, and the hierarchy it was read from.
/// </summary>
/// <param name="HierarchyName">The name of the hierarchy.</param>
/// <param name="Report">The report, read with minimal expansion.</param>
public record ReportDataFilterQuery(string HierarchyName, Report Report);
