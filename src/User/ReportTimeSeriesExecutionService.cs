/*
 * Renders one report for one period into a file. It loads the report, resolves the save format,
 * computes the period, fetches the template and data filter, then fetches each configured series
 * from its data source, aggregates it and renders the workbook. All builders share one
 * ReportTimeStampsCollector, whose mapping goes to the renderer; the template's DataInLine flag
 * chooses between the in-column and in-line renderer. A log request collects timings, row and byte
 * counts as the steps run, is marked Canceled or Failed on exceptions, and is stored on every exit
 * path. The result carries both the requested period and the wider data interval.
 */
using Aspose.Cells;
using Microsoft.Extensions.Logging;
using RallavikSystems.Em2s;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Lordetro.Em2s.Application.Reporting.User
{
    internal class ReportTimeSeriesExecutionService : IReportExecutionService
    {
        /// <summary>
        /// Data is the requested period widened by the report's previous and next periods.
        /// RequestedStart and RequestedEnd are the bare period and are used for the file name and
        /// the result's From and To dates.
        /// </summary>
        private record GenerationPeriod(FiniteIntervalTime Data, DateTime RequestedStart, DateTime RequestedEnd);

        private readonly IReportTimeSeriesAggregationService aggregationService;
        private readonly IAsposeSaveFormatProvider asposeSaveFormatProvider;
        private readonly IDefaultReportTemplateFileProvider defaultReportTemplateFileProvider;
        private readonly ReportDataSourceManager dataSourceManager;
        private readonly IReportFileNameProvider reportFileNameProvider;
        private readonly IReportLogService reportLogService;
        private readonly IReportService reportService;
        private readonly IReportTemplateLibraryService templateLibraryService;
        private readonly ITimeService timeService;
        private readonly IReportDataFilterService reportDataFilterService;

        public ReportTimeSeriesExecutionService(ITimeService timeService, IReportService reportService, IReportLogService reportLogService,
            IReportTimeSeriesAggregationService aggregationService, IReportFileNameProvider reportFileNameProvider,
            IAsposeSaveFormatProvider asposeSaveFormatProvider, IReportTemplateLibraryService templateLibraryService,
            IDefaultReportTemplateFileProvider defaultReportTemplateFileProvider, ReportDataSourceManager dataSourceManager, IReportDataFilterService reportDataFilterService)
        {
            // Only these two dependencies are null-checked; the others are stored as given.
            this.timeService = timeService ?? throw new ArgumentNullException(nameof(timeService));
            this.reportFileNameProvider = reportFileNameProvider ?? throw new ArgumentNullException(nameof(reportFileNameProvider));

            this.aggregationService = aggregationService;
            this.reportService = reportService;
            this.reportLogService = reportLogService;
            this.asposeSaveFormatProvider = asposeSaveFormatProvider;
            this.templateLibraryService = templateLibraryService;
            this.defaultReportTemplateFileProvider = defaultReportTemplateFileProvider;
            this.dataSourceManager = dataSourceManager;
            this.reportDataFilterService = reportDataFilterService;
        }

        /// <summary>
        /// Passes no date, so the period is derived from the current UTC time.
        /// </summary>
        public Task<ReportGenerationResult> RenderLatestAsync(string hierarchyName, Guid reportId, string fileExtension, string dataFilterId, CancellationToken cancellationToken = default)
            => InternalRenderAsync(hierarchyName, reportId, fileExtension, null, dataFilterId, cancellationToken);

        public Task<ReportGenerationResult> RenderAsync(string hierarchyName, Guid reportId, string fileExtension, DateTime date, string dataFilterId, CancellationToken cancellationToken = default)
            => InternalRenderAsync(hierarchyName, reportId, fileExtension, date, dataFilterId, cancellationToken);

        /// <summary>
        /// Row and column caps handed to the renderer: no limit for Pdf and Csv, spreadsheet limits
        /// for the Excel formats and Ods, and an exception for any other save format. The call
        /// happens inside the render's try block, so an unsupported format is logged as Failed.
        /// </summary>
        private static (int rows, int columns) GetMaxWorksheetLimitations(SaveFormat saveFormat)
        {
            return saveFormat switch
            {
                SaveFormat.Pdf => (MaxRowCount: int.MaxValue, MaxColumnCount: int.MaxValue),
                SaveFormat.Csv => (MaxRowCount: int.MaxValue, MaxColumnCount: int.MaxValue),
                SaveFormat.Auto => (MaxRowCount: ReportConstants.Excel.XlsxFormat.MaxRows, MaxColumnCount: ReportConstants.Excel.XlsxFormat.MaxColumns),
                SaveFormat.Xlsm => (MaxRowCount: ReportConstants.Excel.XlsxFormat.MaxRows, MaxColumnCount: ReportConstants.Excel.XlsxFormat.MaxColumns),
                SaveFormat.Xlsx => (MaxRowCount: ReportConstants.Excel.XlsxFormat.MaxRows, MaxColumnCount: ReportConstants.Excel.XlsxFormat.MaxColumns),
                SaveFormat.Excel97To2003 => (MaxRowCount: ReportConstants.Excel.XlsFormat.MaxRows, MaxColumnCount: ReportConstants.Excel.XlsFormat.MaxColumns),
                SaveFormat.Ods => (MaxRowCount: 65536, MaxColumnCount: 16384),
                _ => throw new ArgumentOutOfRangeException(nameof(saveFormat), saveFormat, null),
            };
        }

        /// <summary>
        /// Runs every step inside one try block, so the log written in finally reflects success,
        /// cancellation or failure. Any exception is rethrown to the caller after its status has
        /// been recorded.
        /// </summary>
        private async Task<ReportGenerationResult> InternalRenderAsync(string hierarchyName, Guid reportId, string fileExtension, DateTime? date, string dataFilterId, CancellationToken cancellationToken = default)
        {
            // A missing date means now in UTC. The same value is stored as the log's Date
            // parameter and is the input to the period computation.
            var startDate = date ?? DateTime.UtcNow;
            // Status starts as Succeeded and is overwritten only in the catch blocks.
            var reportLogCreationRequest = new ReportLogCreationRequest()
            {
                ReportId = reportId,
                TimeStart = DateTime.UtcNow,
                Format = fileExtension,
                Status = ReportRenderingStatus.Succeeded,
                Parameters = new ReportLogParameters()
                {
                    TimeZoneId = timeService.TimeZone.Id,
                    Date = startDate,
                    FileExtension = fileExtension
                }
            };

            var timeProcessing = Stopwatch.StartNew();
            try
            {
                cancellationToken.ThrowIfCancellationRequested();
                var report = await reportService.GetAsync(hierarchyName, reportId, ReportQueryExpandType.All, cancellationToken);
                if (report is null)
                {
                    throw new ReportNotFoundException($"The report '{reportId}' was not found.");
                }
                // The extension is checked after the report lookup, so a missing report is
                // reported before an unsupported format.
                if (!asposeSaveFormatProvider.TryGetSaveFormat(fileExtension, out var asposeSaveFormat))
                {
                    throw new ArgumentException($"The file extension '{fileExtension}' is not supported.");
                }
                var generationPeriods = ComputeReportIntervalTime(report, startDate);
                var reportTemplate = await GetReportTemplateFile(report, cancellationToken);
                var dataFilter = await reportDataFilterService.GetReportDataFilter(hierarchyName, reportId, dataFilterId, cancellationToken);
                // data retrieval
                var timeDataRetrieval = Stopwatch.StartNew();
                var timeSeriesCollection = new List<ReportBuildTimeSeries>();
                var timestampsCollector = new ReportTimeStampsCollector();
                // Series are fetched one after another in report order. Each yields one or more
                // builders, and their order in this list is the order given to the renderer.
                foreach (var timeSeries in report.TimeSeriesCollection.TimeSeries)
                {
                    var data = await AppendToTimeSeriesCollectionAsync(timeSeries, timestampsCollector, generationPeriods.Data.Start,
                        generationPeriods.Data.End, reportLogCreationRequest, dataFilter, cancellationToken);
                    timeSeriesCollection.AddRange(data);
                }
                // The retrieval stopwatch is read without being stopped. Its value covers both
                // fetching and aggregating all series.
                reportLogCreationRequest.TimeDataRetrieval = timeDataRetrieval.ElapsedMilliseconds;

                // rendering
                var cultureInfo = new CultureInfo(report.LanguageCode);
                var (maxRowCount, maxColumnCount) = GetMaxWorksheetLimitations(asposeSaveFormat);
                // IsCompatibleV1 is treated as false when the report leaves it unset.
                var renderParameter = new ReportRenderParameter()
                {
                    TimeZoneInfo = timeService.TimeZone,
                    MaxWorksheetRowLimitation = maxRowCount,
                    MaxWorksheetColumnLimitation = maxColumnCount,
                    Culture = cultureInfo,
                    IsCompatibleV1 = report.IsCompatibleV1.GetValueOrDefault()
                };

                var timeRendering = Stopwatch.StartNew();
                byte[] content;
                // The pattern matches when Template is null or DataInLine is not true. Only a
                // report template with DataInLine set uses the in-line renderer, so library and
                // default templates always render in columns.
                if (report.Template is not { DataInLine: true })
                {
                    var renderer = new ReportTimeSeriesInColumnRender(renderParameter, timestampsCollector.TimestampMapping,
                        timeSeriesCollection, reportTemplate.Content, asposeSaveFormat, generationPeriods.Data);
                    content = await renderer.RenderReportAsync(renderParameter, cancellationToken);
                }
                else
                {
                    var renderer = new ReportTimeSeriesInLineRender(renderParameter, timestampsCollector.TimestampMapping,
                        timeSeriesCollection, reportTemplate.Content, asposeSaveFormat, generationPeriods.Data);
                    content = await renderer.RenderReportAsync(renderParameter, cancellationToken);
                }
                timeRendering.Stop();
                reportLogCreationRequest.TimeRendering = timeRendering.ElapsedMilliseconds;
                // ByteCount is the size of the rendered file and is logged only on success.
                reportLogCreationRequest.ByteCount = content.Length;

                // The file name uses the requested start, not the widened data start.
                var fileName = reportFileNameProvider.GetFileName(report.Name, report.Period, fileExtension,
                    generationPeriods.RequestedStart, cultureInfo);
                return new ReportGenerationResult()
                {
                    Content = content,
                    FileName = fileName,
                    FromDate = generationPeriods.RequestedStart,
                    ToDate = generationPeriods.RequestedEnd,
                    DataStart = generationPeriods.Data.Start,
                    DataEnd = generationPeriods.Data.End
                };
            }
            catch (OperationCanceledException)
            {
                // Cancellation is caught before the general handler, so it is logged as Canceled
                // and not as Failed.
                reportLogCreationRequest.Status = ReportRenderingStatus.Canceled;
                throw;
            }
            catch (Exception)
            {
                reportLogCreationRequest.Status = ReportRenderingStatus.Failed;
                throw;
            }
            finally
            {
                timeProcessing.Stop();
                reportLogCreationRequest.TimeProcessing = timeProcessing.ElapsedMilliseconds;
                reportLogCreationRequest.TimeEnd = DateTime.UtcNow;
                // Stores the log on every exit path and passes it the same token as the render.
                await reportLogService.AddLogsAsync(reportLogCreationRequest, cancellationToken);
            }
        }

        /// <summary>
        /// Takes the boundary that GetPrevious returns and the next boundary after it as the
        /// requested period, then widens only the data range. The lookup point is one second after
        /// startDate, so a boundary equal to startDate lies before it. Example: with a daily
        /// period, a one-hour PreviousPeriod and no NextPeriod, the requested range spans one day,
        /// while the data range starts one hour earlier and ends at the same point.
        /// </summary>
        private GenerationPeriod ComputeReportIntervalTime(Report report, DateTime startDate)
        {
            var recurringPeriod = report.Period.ToRecurringPeriod();
            var requestedStart = recurringPeriod.GetPrevious(startDate.AddSeconds(1), timeService.TimeZone);
            var requestedEnd = recurringPeriod.GetNext(requestedStart, timeService.TimeZone);

            var fromDate = requestedStart;
            var toDate = requestedEnd;
            if (report.PreviousPeriod is not null)
            {
                fromDate = fromDate.Add(-report.PreviousPeriod.Value);
            }
            if (report.NextPeriod is not null)
            {
                toDate = toDate.Add(report.NextPeriod.Value);
            }
            return new GenerationPeriod(new FiniteIntervalTime(fromDate, toDate), RequestedStart: requestedStart, RequestedEnd: requestedEnd);
        }

        /// <summary>
        /// Returns the builders for one configured series. A series without a data source becomes
        /// one separator builder, plus one more separator builder for each aggregation, each
        /// carrying only that aggregation's date flag. Any other series returns exactly one
        /// builder, holding the raw series if it is kept, followed by its aggregates.
        /// </summary>
        private async Task<ICollection<ReportBuildTimeSeries>> AppendToTimeSeriesCollectionAsync(ReportTimeSeries timeSeries, ReportTimeStampsCollector timestampsCollector,
            DateTime fromDate, DateTime toDate, ReportLogCreationRequest reportLogCreationRequest, IReportDataFilter dataFilter, CancellationToken cancellationToken)
        {
            var result = new List<ReportBuildTimeSeries>();
            var reportTimeSeriesData = new ReportBuildTimeSeries(timestampsCollector);
            if (timeSeries.DataSource is null)
            {
                reportTimeSeriesData.AddSeparator(timeSeries);
                result.Add(reportTimeSeriesData);
                if (timeSeries.Aggregations is null)
                {
                    return result;
                }

                foreach (var aggregation in timeSeries.Aggregations)
                {
                    var reportTimeSeriesAggregatedData = new ReportBuildTimeSeries(timestampsCollector);
                    reportTimeSeriesAggregatedData.AddSeparator(new()
                    {
                        DisplayValueType = ReportTimeSeriesDisplayValueType.Confident,
                        IncludeDate = aggregation.IncludeDate
                    });
                    result.Add(reportTimeSeriesAggregatedData);
                }

                return result;
            }

            // The query covers the widened interval and carries the series' previous- and
            // next-data flags and the report's data filter.
            var dataSourceQuery = new ReportContentQuery(fromDate, toDate, timeSeries.IncludePreviousData, timeSeries.IncludeNextData, dataFilter);

            // Example: DecimalPlaces 2 gives '#,##0.00' and 0 gives '#,##0'. The raw series and
            // all of its aggregates share this format.
            var format = "#,##0";
            if (timeSeries.Metadata.DecimalPlaces != 0)
            {
                format += "." + new string('0', timeSeries.Metadata.DecimalPlaces);
            }
            var cellDataFormat = new CellDataFormat()
            {
                CustomFormat = format
            };

            IReadOnlyList<ReportTimeSeriesDataSample> data;
            // An error series is not queried at all. It renders from an empty sample list, adds
            // nothing to the row count, and its aggregates are computed over that empty list as
            // well.
            if (timeSeries.IsError)
            {
                data = Array.Empty<ReportTimeSeriesDataSample>();
            }
            else
            {
                data = await dataSourceManager.GetDataAsync(timeSeries.DataSource, dataSourceQuery, cancellationToken);
            }
            // RowCount sums the fetched samples of every series in the report.
            reportLogCreationRequest.RowCount += data.Count;
            // The raw series is left out only when it has aggregations, shows no value
            // and has no date column; in that case only the aggregates appear.
            if (!(timeSeries.Aggregations?.Any() ?? false) || timeSeries.IncludeDate || timeSeries.DisplayValueType != ReportTimeSeriesDisplayValueType.None)
            {
                reportTimeSeriesData.AddTimeSeries(timeSeries.DataSource, timeSeries.Metadata, timeSeries.IsError, timeSeries.IncludeDate, timeSeries.DisplayValueType, timeSeries.IncludeDataComment,
                    timeSeries.IncludeDataValidity, timeSeries.IncludeDataQuality, timeSeries.IncludePreviousData, timeSeries.IncludeNextData, timeSeries.IncludeTimeSeriesInfos, cellDataFormat, data);
            }

            // Numbers the aggregations of this series from 0 in configuration order. The number
            // becomes each aggregate's AggregationIndex.
            var index = 0;
            foreach (var aggregation in timeSeries.Aggregations ?? [])
            {
                var aggregationPeriod = aggregation.AggregationPeriod.ToRecurringPeriod();
                // Each aggregate is computed from the same fetched samples over the widened
                // interval, using the aggregation's own recurring period in the service's time
                // zone. ToArray materializes the result before it is stored in the builder.
                var aggregatesResult = aggregationService.Aggregate(aggregation.AggregationMethod, fromDate, toDate,
                    data, aggregationPeriod, timeService.TimeZone.Id);
                reportTimeSeriesData.AddAggregatedTimeSeries(timeSeries.DataSource, timeSeries.Metadata, index, timeSeries.IsError, aggregation.IncludeDate,
                    cellDataFormat, aggregation.AggregationMethod, aggregatesResult.ToArray());
                index++;
            }
            // Exactly one builder is added here even when the raw series was left out and the
            // builder holds only aggregates.
            result.Add(reportTimeSeriesData);
            return result;
        }

        /// <summary>
        /// Picks the template in priority order: the report's own template first, then a library
        /// template. A report with both uses its own template.
        /// </summary>
        private async Task<ReportTemplateFile> GetReportTemplateFile(Report report, CancellationToken cancellationToken)
        {
            if (report.Template is not null)
            {
                return await reportService.DownloadTemplateFileAsync(report.Template.TemplateId, cancellationToken);
            }
            if (report.TemplateLibrary is not null)
            {
                return await templateLibraryService.GetFileAsync(report.TemplateLibrary.TemplateId, cancellationToken);
            }

            // Use the default template file since none is defined.
            return defaultReportTemplateFileProvider.GetDefaultTemplateFile();
        }
    }
}
