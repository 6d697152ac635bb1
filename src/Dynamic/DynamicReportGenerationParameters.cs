using RallavikSystems.Em2s.Hierarchies;

namespace Lordetro.Em2s.Application.Reporting.Dynamic;

/// <summary>
/// What the data source factories build one dynamic report from: the selected entity, the period
/// and the output format.
/// </summary>
public record DynamicReportGenerationParameters
{
    public EntityHierarchyNode EntityNode { get; init; } = null!;

    public DynamicReportGenerationPeriod Period { get; init; } = null!;

    public DynamicReportFormat Format { get; init; }
}
