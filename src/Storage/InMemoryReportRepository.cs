using System.Globalization;

namespace Lordetro.Em2s.Application.Reporting.Storage;

/// <summary>
/// In-memory report definitions. Each report is kept as the creation request it was last saved
/// from, with its bookkeeping; every read builds a fresh report from it, with or without its series
/// collection.
/// </summary>
internal sealed class InMemoryReportRepository : IReportRepository
{
    private readonly InMemoryReportingStore store;
    private readonly ITimeService timeService;
    private readonly IReadOnlyCollection<IReportType> reportTypes;

    public InMemoryReportRepository(InMemoryReportingStore store, ITimeService timeService, IEnumerable<IReportType> reportTypes)
    {
        this.store = store;
        this.timeService = timeService;
        this.reportTypes = reportTypes.ToList();
    }

    /// <summary>
    /// The report's subscriptions are deleted with it.
    /// </summary>
    public Task DeleteAsync(Guid reportId, CancellationToken cancellationToken)
    {
        lock (this.store.Sync)
        {
            _ = this.GetReport(reportId);
            this.store.Reports.Remove(reportId);
            foreach (var subscription in this.store.Subscriptions.Values.Where(s => s.ReportId == reportId).ToList())
            {
                this.store.Subscriptions.Remove(subscription.Id);
            }

            return Task.CompletedTask;
        }
    }

    /// <summary>
    /// Minimal leaves the series collection out; All includes it.
    /// </summary>
    public Task<Report> GetAsync(Guid reportId, ReportQueryExpandType queryExpand, CancellationToken cancellationToken)
    {
        lock (this.store.Sync)
        {
            return Task.FromResult(this.Build(this.GetReport(reportId), queryExpand));
        }
    }

    /// <summary>
    /// Lists the reports whose parent is one of the given ids (the service has already gathered the
    /// subtree's ids for <see cref="ReportQueryRecursionOption.All"/>), ordered by name. The filter's
    /// name matches any part of the report name, ignoring case; its period types match the period
    /// type names and its report type the report type id, ignoring case; empty criteria are not
    /// applied. TotalReportsCount counts every match before skip and take.
    /// </summary>
    public Task<ReportsChunk> ListAsync(
        IEnumerable<Guid> parentIds,
        int skip,
        int take,
        ReportQueryRecursionOption queryRecursionOption,
        ReportQueryExpandType queryExpand,
        ReportQueryFilter queryFilter,
        CancellationToken cancellationToken)
    {
        var parents = parentIds.ToHashSet();

        lock (this.store.Sync)
        {
            var matches = this.store.Reports.Values
                .Select(r => this.Build(r, queryExpand))
                .Where(r => parents.Contains(r.ParentId) && Matches(r, queryFilter))
                .OrderBy(r => r.Name, StringComparer.CurrentCultureIgnoreCase)
                .ThenBy(r => r.CreatedDate)
                .ToList();

            return Task.FromResult(new ReportsChunk
            {
                Reports = matches.Skip(skip).Take(take).ToList(),
                TotalReportsCount = matches.Count
            });
        }
    }

    public Task<ReportTemplateFile> DownloadTemplateFileAsync(Guid templateId, CancellationToken cancellationToken)
    {
        lock (this.store.Sync)
        {
            var template = this.store.FindTemplate(templateId) ?? throw new ReportTemplateAttachmentNotFoundException($"The template attachment '{templateId}' was not found.");
            return Task.FromResult(template.ToFile());
        }
    }

    public Task<ReportReference> SaveAsync(ReportCreationRequest request, string accountId, CancellationToken cancellationToken)
    {
        var now = this.timeService.GetCurrentUtcTime();

        lock (this.store.Sync)
        {
            return Task.FromResult(this.Save(new StoredReport(Guid.NewGuid(), request.Name, request, accountId, now, accountId, now, 1)));
        }
    }

    /// <summary>
    /// Replaces the definition, keeping its creator and creation date and raising its version number.
    /// </summary>
    public Task<ReportReference> UpdateAsync(Guid reportId, ReportCreationRequest request, string accountId, CancellationToken cancellationToken)
    {
        var now = this.timeService.GetCurrentUtcTime();

        lock (this.store.Sync)
        {
            var existing = this.GetReport(reportId);
            return Task.FromResult(this.Save(existing with
            {
                Name = request.Name,
                Request = request,
                LastModifiedBy = accountId,
                LastModifiedDate = now,
                VersionNumber = existing.VersionNumber + 1
            }));
        }
    }

    /// <summary>
    /// The copy is named with the clone prefix in the report's language ("Copy of ..."), belongs to
    /// the same parent and uses the same template.
    /// </summary>
    public Task<ReportReference> CloneAsync(Guid reportId, string accountId, CancellationToken cancellationToken)
    {
        var now = this.timeService.GetCurrentUtcTime();

        lock (this.store.Sync)
        {
            var source = this.GetReport(reportId);
            var culture = string.IsNullOrEmpty(source.Request.LanguageCode) ? CultureInfo.CurrentUICulture : new CultureInfo(source.Request.LanguageCode);
            var prefix = ReportingUIResources.ResourceManager.GetString(nameof(ReportingUIResources.PrefixOfCloneReport), culture);
            return Task.FromResult(this.Save(source with
            {
                Id = Guid.NewGuid(),
                Name = $"{prefix} {source.Name}",
                CreatedBy = accountId,
                CreatedDate = now,
                LastModifiedBy = accountId,
                LastModifiedDate = now,
                VersionNumber = 1
            }));
        }
    }

    private StoredReport GetReport(Guid reportId)
        => this.store.Reports.TryGetValue(reportId, out var report)
            ? report
            : throw new ReportNotFoundException($"The report '{reportId}' was not found.");

    /// <summary>
    /// Call with the lock held. The report is built once first, so that an unknown template throws
    /// before anything is stored.
    /// </summary>
    private ReportReference Save(StoredReport report)
    {
        _ = this.Build(report, ReportQueryExpandType.Minimal);
        this.store.Reports[report.Id] = report;

        return new ReportReference { Id = report.Id };
    }

    private static bool Matches(Report report, ReportQueryFilter? filter)
    {
        if (filter is null)
        {
            return true;
        }

        return (string.IsNullOrEmpty(filter.ReportName) || report.Name.Contains(filter.ReportName, StringComparison.CurrentCultureIgnoreCase))
            && (filter.ReportPeriodTypes is not { Count: > 0 } || filter.ReportPeriodTypes.Contains(report.Period.PeriodType.ToString(), StringComparer.OrdinalIgnoreCase))
            && (string.IsNullOrEmpty(filter.ReportTypeId) || string.Equals(report.ReportType?.Id, filter.ReportTypeId, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// Call with the lock held. Builds a new report from the stored one, copying everything callers
    /// may change (the report service rewrites series and data sources); series metadata and
    /// validation state are left for the report service to fill. An unknown template attachment or
    /// library template throws <see cref="ReportTemplateNotFoundException"/>.
    /// </summary>
    private Report Build(StoredReport stored, ReportQueryExpandType queryExpand)
    {
        var request = stored.Request;
        ReportTemplate? template = null;
        if (request.Template is not null)
        {
            var file = this.store.FindTemplate(request.Template.TemplateId) ?? throw new ReportTemplateNotFoundException($"The template '{request.Template.TemplateId}' was not found.");
            template = new ReportTemplate
            {
                TemplateId = file.TemplateId,
                FileName = file.FileName,
                ByteCount = file.Content.Length,
                FileFormat = file.FileFormat,
                DataInLine = request.Template.DataInLine
            };
        }

        ReportTemplateLibrary? library = null;
        if (request.LibraryTemplateId is { } libraryTemplateId)
        {
            library = this.store.LibraryEntries.TryGetValue(libraryTemplateId, out var entry)
                ? this.store.ToLibrary(entry)
                : throw new ReportTemplateNotFoundException($"The library template '{libraryTemplateId}' was not found.");
        }

        return new Report
        {
            Id = stored.Id,
            Name = stored.Name,
            Description = request.Description,
            ParentId = request.ParentId,
            Period = request.Period with { },
            PreviousPeriod = request.PreviousPeriod,
            NextPeriod = request.NextPeriod,
            ReportType = this.reportTypes.FirstOrDefault(t => string.Equals(t.Id, request.ReportTypeId, StringComparison.OrdinalIgnoreCase)),
            LanguageCode = request.LanguageCode,
            CreatedBy = stored.CreatedBy,
            CreatedDate = stored.CreatedDate,
            LastModifiedBy = stored.LastModifiedBy,
            LastModifiedDate = stored.LastModifiedDate,
            VersionNumber = stored.VersionNumber,
            IsCompatibleV1 = request.IsCompatibleV1,
            Template = template,
            TemplateLibrary = library,
            TimeSeriesCollection = queryExpand == ReportQueryExpandType.All
                ? new ReportTimeSeriesCollection
                {
                    DataBufferAfter = request.TimeSeriesCollection.DataBufferAfter,
                    DataBufferBefore = request.TimeSeriesCollection.DataBufferBefore,
                    TimeSeries = request.TimeSeriesCollection.TimeSeries.Select((ts, position) => new ReportTimeSeries
                    {
                        Position = position,
                        DataSource = ts.DataSource?.Copy()!,
                        IncludeDate = ts.IncludeDate,
                        DisplayValueType = ts.DisplayValueType,
                        IncludeDataComment = ts.IncludeDataComment,
                        IncludeDataValidity = ts.IncludeDataValidity,
                        IncludeDataQuality = ts.IncludeDataQuality,
                        IncludePreviousData = ts.IncludePreviousData,
                        IncludeNextData = ts.IncludeNextData,
                        IncludeTimeSeriesInfos = ts.IncludeTimeSeriesInfos,
                        Aggregations = (ts.Aggregations ?? []).Select((a, index) => new ReportTimeSeriesAggregation
                        {
                            AggregationMethod = a.AggregationMethod,
                            MaximumGap = a.MaximumGap,
                            IncludeDate = a.IncludeDate,
                            Position = index,
                            AggregationPeriod = a.AggregationPeriod with { }
                        }).ToList()
                    }).ToList()
                }
                : null
        };
    }
}
