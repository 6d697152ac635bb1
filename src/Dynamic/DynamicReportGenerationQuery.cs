/*
 * Bundles the report, target entity node, period and output format that one report generation
 * needs.
 */
namespace Lordetro.Em2s.Application.Reporting.Dynamic;

using RallavikSystems.Em2s.Hierarchies;

public class DynamicReportGenerationQuery
{
    public DynamicReport Report { get; init; }
    public EntityHierarchyNode EntityNode { get; init; }
    public DynamicReportGenerationPeriod Period { get; init; }
    public DynamicReportFormat Format { get; init; }
}
