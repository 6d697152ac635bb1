/*
 * Wraps the entity of a hierarchy node as a dynamic report object, so its properties resolve
 * through template metadata, and keeps the node available as EntityNode.
 */
namespace Lordetro.Em2s.Application.Reporting.Dynamic;

using RallavikSystems.Em2s.Hierarchies;
using Lordetro.Em2s.Application.Entities.Templating;

public class DefaultDynamicReportEntity : DefaultDynamicReportObject, IDynamicReportEntity
{
    public DefaultDynamicReportEntity(EntityHierarchyNode entityNode, IEntityTemplateMetadataProvider entityTemplateMetadataProvider)
        : base(entityNode.Entity, entityTemplateMetadataProvider)
    {
        EntityNode = entityNode;
    }

    public EntityHierarchyNode EntityNode { get; }
}
