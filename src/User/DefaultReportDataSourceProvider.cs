/*
 * Builds a DefaultReportDataSource for hierarchy nodes whose entity is a ScalarTimeSeries, copying
 * the ids of the series, its quantity, storage unit and display unit as strings. Any other node
 * yields null. The explicit IDefaultReportingSourceProvider method narrows a general HierarchyNode
 * to an entity node before handing it to GetDataSourceInternal.
 */
using RallavikSystems.Em2s.Hierarchies;
using RallavikSystems.Em2s.TimeSeries;
using Lordetro.Em2s.Application.Hierarchy;
using Lordetro.Em2s.Application.TimeSeries;

namespace Lordetro.Em2s.Application.Reporting.User
{
    internal class DefaultReportDataSourceProvider : DataSourceProvider<EntityHierarchyNode>, IDefaultReportingSourceProvider, IDefaultHierarchyNodeDataSourceProvider
    {
        DataSource? IDefaultReportingSourceProvider.GetDataSource(HierarchyNode node)
        {
            return node is EntityHierarchyNode entityNode
                ? GetDataSourceInternal(entityNode)
                : null;
        }

        protected override DataSource? GetDataSource(EntityHierarchyNode? node)
        {
            if (node is not { Entity: ScalarTimeSeries ts })
            {
                return null;
            }

            // Each quantity-related id is null when the quantity, unit or display configuration is
            // absent; a null ReportUnitId later falls back to the display unit at conversion time.
            return new DefaultReportDataSource
            {
                Id = ts.Id.ToString(),
                QuantityId = ts.Quantity?.Id.ToString(),
                StorageUnitId = ts.Quantity?.Unit?.Id.ToString(),
                ReportUnitId = ts.Quantity?.DisplayConfiguration?.DisplayUnit?.Id.ToString(),
                IsLinkedToHierarchy = true
            };
        }
    }
}
