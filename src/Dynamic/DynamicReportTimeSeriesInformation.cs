/*
 * Immutable record holding a time series' id, names, hierarchy path and display unit, compared by
 * value.
 */
namespace Lordetro.Em2s.Application.Reporting.Dynamic;

public record DynamicReportTimeSeriesInformation(
    Guid Id, 
    string Name, 
    string Description, 
    string ParentName, 
    string HierarchyPath, 
    RallavikSystems.Em2s.TimeSeries.DisplayUnitInformation DisplayUnit);
