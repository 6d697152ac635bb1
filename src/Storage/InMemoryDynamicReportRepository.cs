using System.Collections.Concurrent;
using Lordetro.Em2s.Application.Hierarchy;
using Lordetro.Em2s.Application.Reporting.Dynamic;
using RallavikSystems.Em2s.Hierarchies;

namespace Lordetro.Em2s.Application.Reporting.Storage;

/// <summary>
/// In-memory dynamic report definitions; each one is stored and handed out as a copy.
/// </summary>
internal sealed class InMemoryDynamicReportRepository : IDynamicReportRepository
{
    private readonly ConcurrentDictionary<Guid, DynamicReport> reports = new();
    private readonly IHierarchyService hierarchyService;

    public InMemoryDynamicReportRepository(IHierarchyService hierarchyService)
    {
        this.hierarchyService = hierarchyService;
    }

    /// <summary>
    /// Returns the reports of the query's node and of every node below it in the workspace
    /// hierarchy, ordered by name; all reports when the query names no node.
    /// </summary>
    public Task<IReadOnlyCollection<DynamicReport>> GetAllAsync(DynamicReportQuery query, CancellationToken cancellationToken = default)
    {
        HashSet<Guid>? nodeIds = null;
        if (query.HierarchyNode is { } node)
        {
            nodeIds = [node.Id];
            var definition = this.hierarchyService.GetDefinition(DefaultHierarchyDefinitions.WorkspaceHierarchy);
            var view = definition is null ? null : this.hierarchyService.GetNode(definition, node.Id);
            AddDescendants(view, nodeIds);
        }

        IReadOnlyCollection<DynamicReport> result = this.reports.Values
            .Where(r => nodeIds is null || nodeIds.Contains(r.HierarchyNodeId))
            .OrderBy(r => r.Name, StringComparer.CurrentCultureIgnoreCase)
            .Select(Copy)
            .ToList();
        return Task.FromResult(result);
    }

    /// <summary>
    /// An unknown id throws <see cref="ReportNotFoundException"/>.
    /// </summary>
    public Task<DynamicReport> GetAsync(Guid id, CancellationToken cancellationToken = default)
    {
        return this.reports.TryGetValue(id, out var report)
            ? Task.FromResult(Copy(report))
            : throw new ReportNotFoundException($"The dynamic report '{id}' was not found.");
    }

    /// <summary>
    /// A report with an empty id is inserted under a new id; otherwise the report with its id is
    /// inserted or replaced.
    /// </summary>
    public Task<DynamicReport> UpsertAsync(DynamicReport report, CancellationToken cancellationToken = default)
    {
        var stored = Copy(report.Id == Guid.Empty ? report with { Id = Guid.NewGuid() } : report);
        this.reports[stored.Id] = stored;

        return Task.FromResult(Copy(stored));
    }

    public Task<bool> DeleteAsync(Guid id, CancellationToken cancellationToken = default)
    {
        return Task.FromResult(this.reports.TryRemove(id, out _));
    }

    private static void AddDescendants(HierarchyNodeView? view, HashSet<Guid> nodeIds)
    {
        foreach (var child in view?.Children ?? [])
        {
            _ = nodeIds.Add(child.Node.Id);
            AddDescendants(child, nodeIds);
        }
    }

    private static DynamicReport Copy(DynamicReport report) => report with { Template = (byte[])report.Template?.Clone()! };
}
