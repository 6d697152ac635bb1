namespace Lordetro.Em2s.Application.Reporting.Dynamic;

using RallavikSystems.Em2s.Hierarchies;

/// <summary>
/// Query parameters for retrieval of <see cref="DynamicReport"/>.
/// </summary>
/// <remarks>
/// <para>
/// A query is a composable object and can be specialised to provide more details about the query to be issued on the report.
/// </para>
/// <para>
/// The retrieval is normally performed recursively over a <see cref="HierarchyNode"/>.
/// </para>
/// </remarks>
public record DynamicReportQuery
{
    /// <summary>
    /// The <see cref="HierarchyNode"/> underneath which the <see cref="DynamicReport"/> objects are displayed.
    /// </summary>
    public HierarchyNode HierarchyNode { get; init; }
}
