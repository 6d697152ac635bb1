namespace Lordetro.Em2s.Application.Reporting.Dynamic;
using System;
using Lordetro.Em2s.Application.BuildingBlocks.Entities;

/// <summary>
/// Represents a report that will be automatically generated for an <see cref="Entity"/> at various times.
/// </summary>
public record DynamicReport
{
    /// <summary>
    /// Each report is bound to one hierarchy node and one entity type; Template holds the document
    /// bytes.
    /// </summary>
    public Guid Id { get; init; }

    public string Name { get; init; }

    public string Description { get; init; }

    public Guid HierarchyNodeId { get; init; }

    public string EntityType { get; init; }

    public byte[] Template { get; init; }
}
