/*
 * Wraps entity hierarchy nodes as report entities and gives each wrapper the template metadata
 * provider. Both the single and the batch call run synchronously and return completed tasks.
 */
using RallavikSystems.Em2s.Hierarchies;
using Lordetro.Em2s.Application.Entities.Templating;

namespace Lordetro.Em2s.Application.Reporting.Dynamic;

internal class DynamicReportEntityFactory : IDynamicReportEntityFactory
{
    private readonly IEntityTemplateMetadataProvider entityTemplateMetadataProvider;

    public DynamicReportEntityFactory(IEntityTemplateMetadataProvider entityTemplateMetadataProvider)
    {
        this.entityTemplateMetadataProvider = entityTemplateMetadataProvider;
    }

    public Task<IDynamicReportEntity> CreateAsync(EntityHierarchyNode entityNode)
    {
        return Task.FromResult<IDynamicReportEntity>(
            new DefaultDynamicReportEntity(entityNode, this.entityTemplateMetadataProvider));
    }

    public Task<IReadOnlyCollection<IDynamicReportEntity>> CreateAsync(IEnumerable<EntityHierarchyNode> entityNodes)
    {
        // ToList creates the wrappers now, so the input sequence is read once and the returned
        // collection is fixed.
        return Task.FromResult<IReadOnlyCollection<IDynamicReportEntity>>(
            entityNodes
                .Select(entityNode => new DefaultDynamicReportEntity(entityNode, this.entityTemplateMetadataProvider))
                .ToList());
    }
}
