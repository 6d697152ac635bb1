using Lordetro.Em2s.Application.Hierarchy;
using RallavikSystems.Em2s.Hierarchies;

namespace Lordetro.Em2s.Application.Reporting.User;

/// <summary>
/// Gives the report data source a hierarchy node offers by default.
/// </summary>
public interface IDefaultReportingSourceProvider
{
    /// <summary>
    /// Returns the node's report data source, or null when the node has none.
    /// </summary>
    DataSource? GetDataSource(HierarchyNode node);
}
