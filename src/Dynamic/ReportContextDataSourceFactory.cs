
/*
 * Builds a data source of report context values: the period start, end and application times plus
 * the generation time, all converted to local time, along with the output format's name.
 */
namespace Lordetro.Em2s.Application.Reporting.Dynamic;

public class ReportContextDataSourceFactory : IDynamicReportDataSourceFactory
{
    private readonly ITimeService timeService;

    public ReportContextDataSourceFactory(ITimeService timeService)
    {
        this.timeService = timeService;
    }

    public Task<object> CreateAsync(DynamicReportGenerationParameters parameters,
        CancellationToken cancellationToken = default)
    {
        // The current time is read in UTC once and converted like the period times, so all four
        // times share the local zone.
        var nowUtc = timeService.GetCurrentUtcTime();

        return Task.FromResult<object>(new ContextDataSource
        {
            StartTime = timeService.ConvertTimeToLocal(parameters.Period.StartTime),
            EndTime = timeService.ConvertTimeToLocal(parameters.Period.EndTime),
            ApplicationTime = timeService.ConvertTimeToLocal(parameters.Period.ApplicationTime),
            GenerationTime = timeService.ConvertTimeToLocal(nowUtc),
            FileType = Enum.GetName(parameters.Format)
        });
    }

    /// <summary>
    /// FileType holds the format's enum member name; Enum.GetName yields null for a value that is
    /// not a defined member.
    /// </summary>
    public class ContextDataSource
    {
        public DateTime StartTime { get; init; }
        public DateTime EndTime { get; init; }
        public DateTime ApplicationTime { get; init; }
        public DateTime GenerationTime { get; init; }
        public string FileType { get; init; }
    }
}
