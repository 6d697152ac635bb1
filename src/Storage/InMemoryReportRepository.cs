using System.Globalization;

namespace Lordetro.Em2s.Application.Reporting.Storage;

/// <summary>
/// In-memory report definitions. Reports are built from the creation requests and stored whole;
/// every read gives a fresh copy, with or without its series collection.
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
            return Task.FromResult(Copy(this.GetReport(reportId), queryExpand));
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
                .Where(r => parents.Contains(r.ParentId) && Matches(r, queryFilter))
                .OrderBy(r => r.Name, StringComparer.CurrentCultureIgnoreCase)
                .ThenBy(r => r.CreatedDate)
                .ToList();

            return Task.FromResult(new ReportsChunk
            {
                Reports = matches.Skip(skip).Take(take).Select(r => Copy(r, queryExpand)).ToList(),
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
            var report = this.Build(Guid.NewGuid(), request, accountId, now, accountId, now, 1);
            this.store.Reports.Add(report.Id, report);

            return Task.FromResult(new ReportReference { Id = report.Id });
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
            var report = this.Build(reportId, request, existing.CreatedBy, existing.CreatedDate, accountId, now, existing.VersionNumber + 1);
            report.IsPersonal = existing.IsPersonal;
            this.store.Reports[reportId] = report;

            return Task.FromResult(new ReportReference { Id = reportId });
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
            var culture = string.IsNullOrEmpty(source.LanguageCode) ? CultureInfo.CurrentUICulture : new CultureInfo(source.LanguageCode);
            var prefix = ReportingUIResources.ResourceManager.GetString(nameof(ReportingUIResources.PrefixOfCloneReport), culture);
            var clone = Copy(source, ReportQueryExpandType.All, Guid.NewGuid(), $"{prefix} {source.Name}");
            clone.CreatedBy = clone.LastModifiedBy = accountId;
            clone.CreatedDate = clone.LastModifiedDate = now;
            clone.VersionNumber = 1;
            this.store.Reports.Add(clone.Id, clone);

            return Task.FromResult(new ReportReference { Id = clone.Id });
        }
    }

    private Report GetReport(Guid reportId)
        => this.store.Reports.TryGetValue(reportId, out var report)
            ? report
            : throw new ReportNotFoundException($"The report '{reportId}' was not found.");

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
    /// Call with the lock held. An unknown template attachment or library template throws
    /// <see cref="ReportTemplateNotFoundException"/>.
    /// </summary>
    private Report Build(Guid id, ReportCreationRequest request, string createdBy, DateTime createdDate, string modifiedBy, DateTime modifiedDate, int versionNumber)
    {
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

        var position = 0;
        return new Report
        {
            Id = id,
            Name = request.Name,
            Description = request.Description,
            ParentId = request.ParentId,
            Period = request.Period with { },
            PreviousPeriod = request.PreviousPeriod,
            NextPeriod = request.NextPeriod,
            ReportType = this.reportTypes.FirstOrDefault(t => string.Equals(t.Id, request.ReportTypeId, StringComparison.OrdinalIgnoreCase)),
            LanguageCode = request.LanguageCode,
            CreatedBy = createdBy,
            CreatedDate = createdDate,
            LastModifiedBy = modifiedBy,
            LastModifiedDate = modifiedDate,
            VersionNumber = versionNumber,
            IsCompatibleV1 = request.IsCompatibleV1,
            Template = template,
            TemplateLibrary = library,
            TimeSeriesCollection = new ReportTimeSeriesCollection
            {
                DataBufferAfter = request.TimeSeriesCollection.DataBufferAfter,
                DataBufferBefore = request.TimeSeriesCollection.DataBufferBefore,
                TimeSeries = request.TimeSeriesCollection.TimeSeries.Select(ts => new ReportTimeSeries
                {
                    Position = position++,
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
        };
    }

    /// <summary>
    /// A deep copy, so callers may change what they get (the report service rewrites series and
    /// data sources) without touching the stored report. Series metadata and validation state are
    /// not stored: they are filled by the report service on each read.
    /// </summary>
    private static Report Copy(Report report, ReportQueryExpandType queryExpand, Guid? id = null, string? name = null) => new()
    {
        Id = id ?? report.Id,
        Name = name ?? report.Name,
        Description = report.Description,
        ParentId = report.ParentId,
        Period = report.Period with { },
        PreviousPeriod = report.PreviousPeriod,
        NextPeriod = report.NextPeriod,
        ReportType = report.ReportType,
        LanguageCode = report.LanguageCode,
        IsPersonal = report.IsPersonal,
        CreatedBy = report.CreatedBy,
        CreatedDate = report.CreatedDate,
        LastModifiedBy = report.LastModifiedBy,
        LastModifiedDate = report.LastModifiedDate,
        VersionNumber = report.VersionNumber,
        IsCompatibleV1 = report.IsCompatibleV1,
        SupportedFormats = report.SupportedFormats?.ToList(),
        DefaultGenerationFormat = report.DefaultGenerationFormat,
        Template = report.Template is { } template
            ? new ReportTemplate { TemplateId = template.TemplateId, FileName = template.FileName, ByteCount = template.ByteCount, FileFormat = template.FileFormat, DataInLine = template.DataInLine }
            : null,
        TemplateLibrary = report.TemplateLibrary is { } library
            ? new ReportTemplateLibrary
            {
                TemplateId = library.TemplateId,
                Name = library.Name,
                Description = library.Description,
                Category = new ReportTemplateLibraryCategory { CategoryId = library.Category.CategoryId, Name = library.Category.Name, Description = library.Category.Description },
                Template = new ReportTemplate { TemplateId = library.Template.TemplateId, FileName = library.Template.FileName, ByteCount = library.Template.ByteCount, FileFormat = library.Template.FileFormat, DataInLine = library.Template.DataInLine }
            }
            : null,
        TimeSeriesCollection = queryExpand == ReportQueryExpandType.All && report.TimeSeriesCollection is { } collection
            ? new ReportTimeSeriesCollection
            {
                DataBufferAfter = collection.DataBufferAfter,
                DataBufferBefore = collection.DataBufferBefore,
                TimeSeries = collection.TimeSeries?.Select(ts => new ReportTimeSeries
                {
                    Position = ts.Position,
                    DataSource = ts.DataSource?.Copy()!,
                    IncludeDate = ts.IncludeDate,
                    DisplayValueType = ts.DisplayValueType,
                    IncludeDataComment = ts.IncludeDataComment,
                    IncludeDataValidity = ts.IncludeDataValidity,
                    IncludeDataQuality = ts.IncludeDataQuality,
                    IncludePreviousData = ts.IncludePreviousData,
                    IncludeNextData = ts.IncludeNextData,
                    IncludeTimeSeriesInfos = ts.IncludeTimeSeriesInfos,
                    Aggregations = ts.Aggregations?.Select(a => new ReportTimeSeriesAggregation
                    {
                        AggregationMethod = a.AggregationMethod,
                        MaximumGap = a.MaximumGap,
                        IncludeDate = a.IncludeDate,
                        Position = a.Position,
                        AggregationPeriod = a.AggregationPeriod with { }
                    }).ToList()
                }).ToList()
            }
            : null
    };
}
