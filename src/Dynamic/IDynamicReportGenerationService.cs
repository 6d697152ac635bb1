/*
 * Declares dynamic report generation: writing the report for a query into a caller-supplied
 * stream, and producing its file name in a separate call.
 */
namespace Lordetro.Em2s.Application.Reporting.Dynamic;

public interface IDynamicReportGenerationService
{
    Task GenerateAsync(
        DynamicReportGenerationQuery query,
        Stream outputStream,
        CancellationToken cancellationToken = default);

    Task<string> GenerateFileNameAsync(
        DynamicReportGenerationQuery query,
        CancellationToken cancellationToken = default);
}
