using RallavikSystems.Em2s.Hierarchies;

namespace Lordetro.Em2s.Application.Reporting.Dynamic;

/// <summary>
/// Wraps entity nodes as dynamic report entities.
/// </summary>
public interface IDynamicReportEntityFactory
{
    Task<IDynamicReportEntity> CreateAsync(EntityHierarchyNode entityNode);

    /// <summary>
    /// Keeps the order of the nodes.
    /// </summary>
    Task<IReadOnlyCollection<IDynamicReportEntity>> CreateAsync(IEnumerable<EntityHierarchyNode> entityNodes);
}
