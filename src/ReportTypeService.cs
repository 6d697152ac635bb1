using System;
using System.Collections.Generic;
using System.Linq;
using RallavikSystems.Em2s;

namespace Lordetro.Em2s.Application.Reporting;
/// <summary>
/// Holds a snapshot of the registered report types taken at construction.
/// </summary>
internal class ReportTypeService
        : IReportTypeService
{
    private readonly List<IReportType> reportTypes;

    public ReportTypeService(IEnumerable<IReportType> reportTypes)
    {
        this.reportTypes = [..reportTypes];
    }

    /// <summary>
    /// Returns a copy, so callers cannot change the service's list.
    /// </summary>
    public IReadOnlyList<IReportType> GetReportTypes() => reportTypes.ToArray();
}

/// <summary>
/// Extension methods for report types
/// </summary>
public static class ReportTypeServiceExtensions
{
    /// <summary>
    /// Converts a <see cref="IReportType"/> to its API model representation.
    /// </summary>
    /// <param name="reportType">Report type to convert</param>
    /// <returns>API model representation of the report type</returns>
    public static ReportTypeResultModel ToModel(this IReportType reportType)
    {
        ValidationHelper.IsNotNull(reportType);

        return new ReportTypeResultModel(reportType.Id, reportType.DisplayName.Value);
    }

    /// <summary>
    /// Determines whether the specified report type identifier exists within the report type service.
    /// </summary>
    /// <param name="reportTypeService">The report type service containing available report types.</param>
    /// <param name="reportTypeId">The identifier of the report type to check for existence.</param>
    /// <returns><c>true</c> if the report type exists; otherwise, <c>false</c>.</returns>
    public static bool Exists(this IReportTypeService reportTypeService, string reportTypeId)
    {
        ValidationHelper.IsNotNull(reportTypeService);
        ValidationHelper.IsNotNull(reportTypeId);
        

        // Ids are compared case-insensitively.
        return reportTypeService.GetReportTypes().Any(rt => rt.Id.Equals(reportTypeId, StringComparison.OrdinalIgnoreCase));
        
    }
}
