namespace Lordetro.Em2s.Application.Reporting.Dynamic;

/// <summary>
/// The period a dynamic report is generated for, in UTC: data from StartTime to EndTime, entity
/// values as of ApplicationTime.
/// </summary>
public record DynamicReportGenerationPeriod
{
    public DateTime StartTime { get; init; }

    public DateTime EndTime { get; init; }

    public DateTime ApplicationTime { get; init; }
}
