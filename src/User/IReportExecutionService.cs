/*
 * Renders a report of a hierarchy into a file of the given extension with a data filter id
 * applied. One method takes an explicit date; the other does not.
 */
using System.Threading.Tasks;

namespace Lordetro.Em2s.Application.Reporting.User;

public interface IReportExecutionService
{
    Task<ReportGenerationResult> RenderAsync(
        string hierarchyName,
        Guid reportId,
        string fileExtension,
        DateTime date,
        string dataFilterId,
        CancellationToken cancellationToken = default
    );

    /// <summary>
    /// Takes the same inputs as RenderAsync except the date.
    /// </summary>
    Task<ReportGenerationResult> RenderLatestAsync(
        string hierarchyName,
        Guid reportId,
        string fileExtension,
        string dataFilterId,
        CancellationToken cancellationToken = default
    );
}
