using RallavikSystems.Em2s.Hierarchies;

namespace Lordetro.Em2s.Application.Reporting.Dynamic;

/// <summary>
/// An entity of the hierarchy as a dynamic report template sees it.
/// </summary>
public interface IDynamicReportEntity : IDynamicReportObject
{
    /// <summary>
    /// Gets the hierarchy node that holds the entity.
    /// </summary>
    EntityHierarchyNode EntityNode { get; }
}
