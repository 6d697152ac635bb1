/*
 * Declares the lookups for entities a dynamic report can target: the allowed entity types, every
 * hierarchy node matching a query, and one node matching a single-item query.
 */
using RallavikSystems.Em2s.Hierarchies;

namespace Lordetro.Em2s.Application.Reporting.Dynamic;

public interface IDynamicReportEntityProvider
{
    Task<IReadOnlyCollection<DynamicReportEntityType>> GetAllowedTypesAsync(
        CancellationToken cancellationToken = default);

    Task<IReadOnlyCollection<EntityHierarchyNode>> GetAllAsync(
        DynamicReportEntityProviderQuery query,
        CancellationToken cancellationToken = default);

    Task<EntityHierarchyNode> GetAsync(
        DynamicReportEntityProviderSingleQuery query,
        CancellationToken cancellationToken = default);
}
