/*
 * Handles the service side of user reports: it checks arguments, hands storage to the report
 * repository and checks reports against the hierarchy. Every read goes through GetReportAsync. It
 * loads the report, finds its parent node, then sends each time series through
 * ValidateAndFillTimeSeriesInfosAsync by way of TransformInvalidSeriesIntoSeparators. Series whose
 * data source is missing or not found come back as blank separator entries, and valid ones come
 * back with fresh metadata and units. Saves and updates run the creation request validator before
 * the repository is called. History entries are never stored: they are computed by stepping the
 * report's recurring period from an end date and paging the windows this produces.
 */
using System.Globalization;
using Microsoft.Extensions.Logging;
using RallavikSystems.Em2s;
using RallavikSystems.Em2s.Hierarchies;
using Lordetro.Em2s.Application.Web.API.Abstractions.Hierarchy;
using Lordetro.Em2s.Application.Web.API.Hierarchy;

namespace Lordetro.Em2s.Application.Reporting.User
{
    internal class ReportService : IReportService
    {
        /// <summary>
        /// "Data source ID is missing".  This message is noly saved in the database.  That's why it's not
        /// in Ressources.fr-FR resx file.
        /// </summary>
        private const string DataSourceIdIsMissing = "Data source ID is missing";

        private readonly IHierarchyService hierarchyService;
        private readonly DefaultReportCreationRequestValidator reportCreationRequestValidator;
        private readonly ReportDataSourceManager dataSourceManager;
        private readonly IReportFileNameProvider reportFileNameProvider;
        private readonly IReportRepository repository;
        private readonly ITimeService timeService;
        private readonly ILogger<ReportService> logger;

        public ReportService(ITimeService timeService, IReportRepository repository, IReportFileNameProvider reportFileNameProvider, IHierarchyService hierarchyService, DefaultReportCreationRequestValidator reportCreationRequestValidator, ReportDataSourceManager dataSourceManager, ILogger<ReportService> logger)
        {
            this.timeService = timeService ?? throw new ArgumentNullException(nameof(timeService));
            this.repository = repository ?? throw new ArgumentNullException(nameof(repository));
            this.reportFileNameProvider = reportFileNameProvider;
            this.hierarchyService = hierarchyService;
            this.reportCreationRequestValidator = reportCreationRequestValidator;
            this.dataSourceManager = dataSourceManager;
            this.logger = logger;
        }

        public Task DeleteAsync(Guid reportId, CancellationToken cancellationToken = default)
        {
            // The id is checked before the repository is touched. Deleting, including what happens
            // for an unknown id, is left entirely to the repository.
            reportId.IsValidId(nameof(reportId));
            return repository.DeleteAsync(reportId, cancellationToken);
        }

        public async Task<ChangeParentReportResult> GetByChangingParentAsync(string hierarchyName, Guid newParentId, Guid reportId, CancellationToken cancellationToken = default)
        {
            // The new parent id is passed as the getter, so series are checked against the
            // destination node rather than the stored one. ParentId is set on the returned object
            // only and nothing is saved here.
            var (report, variablesHaveBeenRemoved) = await GetReportAsync(hierarchyName, reportId, _ => newParentId, ReportQueryExpandType.All, cancellationToken);
            report.ParentId = newParentId;
            return new ChangeParentReportResult { Report = report, VariablesHaveBeenRemoved = variablesHaveBeenRemoved };
        }

        public async Task<ICollection<ReportHistoryEntry>> GetReportHistoryEntriesByDateDescAsync(Guid reportId, DateTime? fromDate, DateTime? toDate, int skip, int take, CancellationToken cancellationToken)
        {
            reportId.IsValidId(nameof(reportId));
            skip.IsGreaterOrEqualThan(0, nameof(skip));
            take.IsGreaterOrEqualThan(0, nameof(take));
            var report = await repository.GetAsync(reportId, ReportQueryExpandType.Minimal, cancellationToken);
            var recurringPeriod = report.Period.ToRecurringPeriod();
            var reportHistoryEntries = new List<ReportHistoryEntry>();
            // The culture comes from the stored report, so titles follow the report's language. An
            // unknown code makes this constructor throw before any entry is built.
            var cultureInfo = new CultureInfo(report.LanguageCode);
            // realFromDate is the real date limit that we should not exceed in the loop (in order not to go below fromDate).
            DateTime? realFromDate = fromDate is null ? null : recurringPeriod.GetPrevious(fromDate.Value.AddSeconds(-1), timeService.TimeZone);
            var realToDate = toDate ?? DateTime.UtcNow; // If toDate is not defined, we take utc now as default value.
            // Next first entry of the list should be the next recurring date after realToDate (if realToDate is a recurring date).
            // ToDate of the first entry should be equal to realToDate (it could be greater than utc now).
            realToDate = recurringPeriod.GetNext(realToDate.AddSeconds(1), timeService.TimeZone);
            // Just a safe number of entries resulting of the skip and the take.
            var realTake = skip + take;
            // Each window ends at currentToDate and starts at GetPrevious of it. Each start then
            // becomes the next end, so the windows chain without gaps.
            var currentToDate = realToDate;
            // The loop stops after skip + take windows, or earlier once a window end is no later
            // than realFromDate. For example, skip 2 and take 3 give 5 passes: passes 0 and 1 only
            // step the date, and passes 2 to 4 add 3 entries. With skip and take both 0, the
            // result is empty.
            for (var i = 0; i < realTake && (realFromDate is null || currentToDate > realFromDate); i++)
            {
                var currentFromDate = recurringPeriod.GetPrevious(currentToDate, timeService.TimeZone);
                // Skipped windows still have to be walked, because every window's dates depend on
                // the one before it.
                if (i < skip)
                {
                    currentToDate = currentFromDate;
                    continue;
                }
                // The title comes from the window's start date, not its end.
                var title = reportFileNameProvider.GetDisplayName(report.Name, report.Period, currentFromDate, cultureInfo);
                reportHistoryEntries.Add(new() { FromDate = currentFromDate, ToDate = currentToDate, Title = title });
                currentToDate = currentFromDate;
            }
            return reportHistoryEntries;
        }

        /// <summary>
        /// Rebuilds the series list in order and renumbers Position from 0. Separators and valid
        /// series keep one slot each. An invalid series is replaced by as many new separators as it
        /// used cells, so the columns after it don't shift. For example, valid A, then invalid B
        /// using 3 cells, then valid C gives A at 0, separators at 1 to 3, and C at 4. The flag
        /// returned is true if at least one series was replaced.
        /// </summary>
        private async Task<(List<ReportTimeSeries> timeSeriesCollection, bool variablesHaveBeenRemoved)> TransformInvalidSeriesIntoSeparators(Report report, HierarchyNodeView parentNode, CancellationToken cancellationToken)
        {
            var result = new List<ReportTimeSeries>();
            var position = 0;
            var variablesHaveBeenRemoved = false;
            // The null-forgiving operators rely on the caller, which only calls this when
            // TimeSeries is not null.
            foreach (var timeSeries in report.TimeSeriesCollection!.TimeSeries!)
            {
                if (timeSeries.IsSeparator())
                {
                    timeSeries.Position = position++;
                    result.Add(timeSeries);
                }
                else if (await ValidateAndFillTimeSeriesInfosAsync(timeSeries, parentNode, cancellationToken))
                {
                    timeSeries.Position = position++;
                    result.Add(timeSeries);
                }
                else
                {
                    variablesHaveBeenRemoved = true;
                    // A series that uses no cells adds no separator and simply disappears from the
                    // list.
                    var usedCellsCount = timeSeries.GetUsedCellsCount(); // number of columns associated.
                    for (var i = 0; i < usedCellsCount; i++)
                    {
                        var separator = new ReportTimeSeries { Position = position++ };
                        result.Add(separator);
                    }
                }
            }
            return (result, variablesHaveBeenRemoved);
        }

        /// <summary>
        /// Plain reads check series against the report's stored parent.
        /// </summary>
        public async Task<Report> GetAsync(string hierarchyName, Guid reportId, ReportQueryExpandType queryExpand, CancellationToken cancellationToken = default) => (await GetReportAsync(hierarchyName, reportId, r => r.ParentId, queryExpand, cancellationToken)).report;

        /// <summary>
        /// The getter lets callers choose which parent node the series are checked against. It is
        /// called after the report is loaded, because the default reads ParentId from it.
        /// </summary>
        private async Task<(Report report, bool variablesHaveBeenRemoved)> GetReportAsync(string hierarchyName, Guid reportId, Func<Report, Guid> parentIdGetter, ReportQueryExpandType queryExpand, CancellationToken cancellationToken = default)
        {
            reportId.IsValidId(nameof(reportId));
            // Every log entry written until this method returns carries the report id.
            using var scope = logger.BeginNamedScope(ReportingTracing.TraceNames.Reporting, ("report_id", reportId));

            // An unknown hierarchy name fails before the repository is queried.
            var hierarchyDefinition = hierarchyService.GetDefinition(hierarchyName) ?? throw new HierarchyNotFoundException();
            var report = await repository.GetAsync(reportId, queryExpand, cancellationToken);
            // Time series can become invalid if for example an old data source is removed from it's node.
            var node = hierarchyService.GetNode(hierarchyDefinition, parentIdGetter(report));
            // A report whose parent id matches no node is treated like an unknown hierarchy. The
            // id is logged first, because the exception carries no details.
            if (node is null)
            {
                logger.LogError("No hierarchy node found matching identifier: {ParentId}", parentIdGetter(report));
                throw new HierarchyNotFoundException();
            }
            bool variablesHaveBeenRemoved = false;
            // A report with no collection, or with no series list, is returned as loaded and the
            // flag stays false.
            if (report.TimeSeriesCollection?.TimeSeries is not null)
                (report.TimeSeriesCollection.TimeSeries, variablesHaveBeenRemoved) = await TransformInvalidSeriesIntoSeparators(report, node, cancellationToken);
            return (report, variablesHaveBeenRemoved);
        }

        /// <summary>
        /// Checks if a time series is valid (i.e. data-source exists).
        /// It then fills the time series infos.
        /// </summary>
        /// <param name="timeSeries">The time series to check.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <param name="reportParentNode">The hierarchy node the report belongs to.</param>
        /// <returns>True if time series have become valid.</returns>
        private async Task<bool> ValidateAndFillTimeSeriesInfosAsync(ReportTimeSeries timeSeries, HierarchyNodeView reportParentNode, CancellationToken cancellationToken = default)
        {
            // DataSource is not null here, because separators, the series with a null DataSource,
            // are filtered out by the caller. The error text is stored on the series, but the
            // caller drops failed series from its result.
            if (string.IsNullOrEmpty(timeSeries.DataSource.Id))
            {
                logger.LogError(DataSourceIdIsMissing);
                timeSeries.Error = DataSourceIdIsMissing;
                return false;
            }
            var timeSeriesDescription = await dataSourceManager.GetReportTimeSeriesDescriptionAsync(timeSeries.DataSource, reportParentNode, cancellationToken);
            // A data source that is not found under the report's node is also rejected, and the
            // hierarchy name goes into the stored error.
            if (!timeSeriesDescription.Exists)
            {
                logger.LogError("Timeseries {DataSourceId} was not found in hierarchy {HierarchyName}", timeSeries.DataSource.Id, reportParentNode.Hierarchy.Name);
                timeSeries.Error = $"Timeseries {timeSeries.DataSource.Id} was not found in hierarchy {reportParentNode.Hierarchy.Name}.";
                return false;
            }
            // Time series belongs to valid node and exists, so we transform it into a valid one with filled metadata.
            timeSeries.Metadata = timeSeriesDescription;
            // Filling missing Quantity ID information (in the case of data-source that come from a meter (basic wizard)) from metadata.
            if (string.IsNullOrWhiteSpace(timeSeries.DataSource.QuantityId))
            {
                timeSeries.DataSource.QuantityId = timeSeries.Metadata.QuantityId;
                timeSeries.DataSource.StorageUnitId = timeSeries.Metadata.StorageUnitId;
            }
            else if (timeSeries.DataSource.QuantityId != timeSeries.Metadata.QuantityId)
            {
                timeSeries.DataSource.QuantityId = timeSeries.Metadata.QuantityId;
                timeSeries.DataSource.StorageUnitId = timeSeries.Metadata.StorageUnitId;
                timeSeries.DataSource.ReportUnitId = null;
            }
            if (timeSeries.DataSource.StorageUnitId != timeSeries.Metadata.StorageUnitId)
            {
                timeSeries.DataSource.StorageUnitId = timeSeries.Metadata.StorageUnitId; //It's a safety.
            }
            // After these steps QuantityId, StorageUnitId and ReportUnitId on the data source all
            // equal the metadata values, whichever branch ran above.
            if (timeSeries.DataSource.ReportUnitId != timeSeries.Metadata.ReportUnitId)
            {
                timeSeries.DataSource.ReportUnitId = timeSeries.Metadata.ReportUnitId;
            }
            // Clears any error flag carried over, so the series counts as valid from here on.
            timeSeries.IsError = false;
            return true;
        }

        public Task<ReportsChunk> ListReport(string hierarchyName, Guid parentId, int skip, int take, ReportQueryRecursionOption queryRecursionOption, ReportQueryExpandType queryExpand, ReportQueryFilter queryFilter, CancellationToken cancellationToken = default)
        {
            skip.IsGreaterOrEqualThan(0, nameof(skip));
            take.IsGreaterOrEqualThan(0, nameof(take));

            // Unlike GetReportAsync, this path never loads a node unless recursion is All.
            var hierarchyDefinition = hierarchyService.GetDefinition(hierarchyName);
            if (hierarchyDefinition is null)
            {
                throw new HierarchyNotFoundException();
            }
            var parentIds = new List<Guid>();
            // ParentFirst queries only the given parent. All collects the ids of the parent's part
            // of the hierarchy.
            switch (queryRecursionOption)
            {
                case ReportQueryRecursionOption.ParentFirst:
                    parentIds.Add(parentId);
                    break;
                case ReportQueryRecursionOption.All:
                    // The node returned is not used. The extractor's callback fills parentIds as
                    // GetNode walks the hierarchy, and the list holds its final contents only
                    // after this call returns.
                    hierarchyService.GetNode(hierarchyDefinition, parentId, new NodeHierarchyExtractor(parentId, ids => parentIds.AddRange(ids)));
                    break;
                default:
                    // Any option other than the two handled above is rejected before the
                    // repository is called.
                    throw new ArgumentOutOfRangeException(nameof(queryRecursionOption), queryRecursionOption, null);
            }
            // The chosen option is passed on as well, so the repository receives both the ids and
            // how they were gathered.
            return repository.ListAsync(parentIds, skip, take, queryRecursionOption, queryExpand, queryFilter, cancellationToken);
        }

        /// <inheritdoc />
        public Task<ReportTemplateFile> DownloadTemplateFileAsync(Guid templateId, CancellationToken cancellationToken)
        {
            templateId.IsValidId(nameof(templateId));
            return repository.DownloadTemplateFileAsync(templateId, cancellationToken);
        }

        public async Task<ReportReference> SaveAsync(ReportCreationRequest request, string userId, CancellationToken cancellationToken = default)
        {
            request.IsNotNull(nameof(request));
            // Validation runs before the repository, so a request that the validator rejects is
            // not saved.
            reportCreationRequestValidator.Validate(request);
            return await repository.SaveAsync(request, userId, cancellationToken);
        }

        public async Task<ReportReference> UpdateAsync(Guid reportId, ReportCreationRequest request, string userId, CancellationToken cancellationToken = default)
        {
            reportId.IsValidId(nameof(reportId));
            request.IsNotNull(nameof(request));
            // The same validator is used for updates, so updates follow the same rules as
            // creation.
            reportCreationRequestValidator.Validate(request);
            return await repository.UpdateAsync(reportId, request, userId, cancellationToken);
        }

        public async Task<ReportReference> CloneAsync(Guid reportId, string userId, CancellationToken cancellationToken = default)
        {
            // Copying is done entirely by the repository, and its reference is returned as is.
            return await repository.CloneAsync(reportId, userId, cancellationToken);
        }
    }
}
