using System.ComponentModel;
using System.Reflection;
using RallavikSystems.Em2s.Hierarchies;
using RallavikSystems.Em2s.TimeSeries;

namespace Lordetro.Em2s.Application.Reporting.User;

/// <summary>
/// Helpers for report data source content providers.
/// </summary>
public static class ReportDataSourceHelper
{
    /// <summary>
    /// Describes the series held by the node: names and path from the hierarchy, the quantity, and
    /// the report unit, which is the given one or else the quantity's display unit (then its storage
    /// unit for the symbol). The parent's type name is the entity type's [DisplayName], else its name.
    /// </summary>
    public static ReportTimeSeriesDescription CreateDefaultReportTimeSeriesDescription(HierarchyNodeView node, Quantity? quantity, Unit? reportUnit)
    {
        var entity = (node.Node as EntityHierarchyNode)?.Entity;
        reportUnit ??= quantity?.DisplayConfiguration?.DisplayUnit;
        var parent = node.Parent?.Node;

        return new ReportTimeSeriesDescription
        {
            Exists = true,
            Name = node.Node.Name,
            Description = entity?.Description,
            Path = node.Path,
            Mnemonic = entity?.Mnemonic,
            Quantity = quantity?.Name,
            UnitSymbol = (reportUnit ?? quantity?.Unit)?.Symbol,
            DecimalPlaces = quantity?.DisplayConfiguration?.DecimalPlaces ?? 0,
            QuantityId = quantity?.Id.ToString(),
            StorageUnitId = quantity?.Unit?.Id.ToString(),
            ReportUnitId = reportUnit?.Id.ToString(),
            Parent = parent is null
                ? null
                : new ReportTimeSeriesParentDescription(
                    parent.Name,
                    parent is EntityHierarchyNode { Entity: var parentEntity }
                        ? LocalizableString.FromResource(() => parentEntity.GetType().GetCustomAttribute<DisplayNameAttribute>()?.DisplayName ?? parentEntity.GetType().Name)
                        : null,
                    (parent as EntityHierarchyNode)?.Entity.Mnemonic)
        };
    }
}
