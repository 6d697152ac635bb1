/*
 * Finds entity nodes under a parent node of the workspace hierarchy for reports, limited to the
 * entity types the filter service allows. Both lookups first resolve the parent through the
 * hierarchy service with the injected view. They then map the requested type code to a registered
 * type and match entities with CLR instance checks, so subtypes qualify. The list lookup walks the
 * whole subtree breadth first, and the single lookup finds one node by id.
 */
using RallavikSystems.Em2s.Hierarchies;
using Lordetro.Em2s.Application.Hierarchy;

namespace Lordetro.Em2s.Application.Reporting.Dynamic;

internal class DynamicReportEntityProvider : IDynamicReportEntityProvider
{
    private readonly DynamicReportEntityTypeFilterService entityTypeFilterService;
    private readonly IHierarchyService hierarchyService;
    private readonly IHierarchyView hierarchyView;

    public DynamicReportEntityProvider(
        DynamicReportEntityTypeFilterService entityTypeFilterService,
        IHierarchyService hierarchyService,
        IHierarchyView hierarchyView)
    {
        this.entityTypeFilterService = entityTypeFilterService;
        this.hierarchyService = hierarchyService;
        this.hierarchyView = hierarchyView;
    }

    /// <summary>
    /// Returns the filter service's cached concrete types as a completed task.
    /// </summary>
    public Task<IReadOnlyCollection<DynamicReportEntityType>> GetAllowedTypesAsync(CancellationToken cancellationToken = default)
    {
        return Task.FromResult(this.entityTypeFilterService.GetEntityTypes());
    }

    public Task<IReadOnlyCollection<EntityHierarchyNode>> GetAllAsync(DynamicReportEntityProviderQuery query, CancellationToken cancellationToken = default)
    {
        var definition = this.hierarchyService.GetDefinition(DefaultHierarchyDefinitions.WorkspaceHierarchy);
        // The node is resolved through the hierarchy view, as in the single lookup below.
        var parentView = this.hierarchyService.GetNode(definition, query.ParentHierarchyNodeId, this.hierarchyView);

        var entityType = this.entityTypeFilterService.GetEntityType(query.EntityType);
        if (entityType is null)
        {
            throw new ArgumentException("Unregistered dynamic report entity type: " + query.EntityType, "query.EntityType");
        }

        // ToList runs the lazy walk at once, so results come in level order: the parent itself
        // first, then each deeper level.
        return Task.FromResult<IReadOnlyCollection<EntityHierarchyNode>>(this.SelectEntityNodes(parentView, entityType.ClrType)
            .ToList());
    }

    public Task<EntityHierarchyNode?> GetAsync(DynamicReportEntityProviderSingleQuery query, CancellationToken cancellationToken = default)
    {
        var definition = this.hierarchyService.GetDefinition(DefaultHierarchyDefinitions.WorkspaceHierarchy);
        var parentView = this.hierarchyService.GetNode(definition, query.ParentHierarchyNodeId, this.hierarchyView);
        // A null from Find ends the lookup with a null result before the type code is checked, so
        // an unknown id never throws, even with a bad type code.
        var entityView = parentView.Find(query.EntityHierarchyNodeId);
        if (entityView is null)
        {
            return Task.FromResult<EntityHierarchyNode?>(null);
        }

        var entityNode = entityView.Node as EntityHierarchyNode;
        var entityType = this.entityTypeFilterService.GetEntityType(query.EntityType);

        if (entityType is null)
        {
            throw new ArgumentException("Unregistered dynamic report entity type: " + query.EntityType, "query.EntityType");
        }

        // A null node here also covers a node that is not an EntityHierarchyNode, because the 'as'
        // cast above gives null for it.
        if (entityNode is null || !entityType.ClrType.IsInstanceOfType(entityNode.Entity))
        {
            return Task.FromResult<EntityHierarchyNode?>(null);
        }

        return Task.FromResult<EntityHierarchyNode?>(entityNode);
    }

    private HierarchyNodeView GetHierarchyNodeView(Guid nodeId)
    {
        var definition = this.hierarchyService.GetDefinition(DefaultHierarchyDefinitions.WorkspaceHierarchy);
        return this.hierarchyService.GetNode(definition, nodeId, this.hierarchyView);
    }

    /// <summary>
    /// Lazily walks the subtree breadth first with a queue and yields the root and every descendant
    /// whose entity is an instance of entityType. Nodes that are not entity nodes are skipped, but
    /// their children are still visited.
    /// </summary>
    private IEnumerable<EntityHierarchyNode> SelectEntityNodes(HierarchyNodeView rootView, Type entityType)
    {
        // breadth first search

        var nodesToFilter = new Queue<HierarchyNodeView>();
        nodesToFilter.Enqueue(rootView);

        while (nodesToFilter.Count > 0)
        {
            var nodeView = nodesToFilter.Dequeue();

            if (nodeView.Node is EntityHierarchyNode entityNode && entityType.IsInstanceOfType(entityNode.Entity))
            {
                yield return entityNode;
            }

            foreach (var childNode in nodeView.Children)
            {
                nodesToFilter.Enqueue(childNode);
            }
        }
    }
}
