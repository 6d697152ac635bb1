namespace Lordetro.Em2s.Application.Reporting.Dynamic;

using System;
using Lordetro.Em2s.Application.BuildingBlocks.Entities;

/// <summary>
/// Query parameters to retrieve the dynamic report for an retrieval candidate <see cref="Entity"/>
/// </summary>
/// <remarks>
/// A query is a composable object and can be specialised to provide more details about the query to be issued on the report.
/// </remarks>
public record DynamicReportEntityProviderQuery
{
    /// <summary>
    /// The id of the <see cref="Hierarchies.HierarchyNode"/> that is the parent of the dynamic reports found by the retrieval process.
    /// </summary>
    public Guid ParentHierarchyNodeId { get; init; }

    /// <summary>
    /// The Qualified type name of the <see cref="Entity"/> of the the dynamic report.
    /// </summary>
    public string EntityType { get; init; }
}

/// <summary>
/// Query parameters to retrieve the dynamic report for an exact <see cref="Entity"/>
/// </summary>
/// <remarks>
/// A query is a composable object and the dynamic report for a single <see cref="Entity"/>
/// is just an extension of the basic <see cref="DynamicReportEntityProviderQuery"/>.
/// </remarks>
public record DynamicReportEntityProviderSingleQuery : DynamicReportEntityProviderQuery
{
    /// <summary>
    /// The id of the <see cref="Hierarchies.HierarchyNode"/> of the exact entity.
    /// </summary>
    public Guid EntityHierarchyNodeId { get; init; }
}
