/*
 * Parameters attached to a report log, where only Date can change after initialization.
 */
namespace Lordetro.Em2s.Application.Reporting.User;

public class ReportLogParameters
{
    public string? FileExtension { get; init; }
    public DateTime Date { get; set; }
    public string? TimeZoneId { get; init; }
}
