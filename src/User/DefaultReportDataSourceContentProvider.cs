/*
 * Supplies report content for a data source that names a double-valued time series by Guid: a
 * description built from the report's hierarchy node, and samples for a report time window
 * converted to a report unit. GetDataAsync resolves the series through the entity store and may
 * fetch one sample before the window. It then fetches the window itself and may fetch one sample
 * after it, and converts all of them in one pass. Conversion loads comments once for the span from
 * the first to the last sample, converts values to the report unit, and attaches a raw original
 * value where the sample carries one. When the query's filter implements
 * ITimeSeriesReportDataFilter, it may replace each of the three queries before it runs.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using RallavikSystems.Em2s;
using RallavikSystems.Em2s.Core.Common.Extensions;
using RallavikSystems.Em2s.Execution;
using RallavikSystems.Em2s.Hierarchies;
using RallavikSystems.Em2s.TimeSeries;
using Lordetro.Em2s.Application.TimeSeries;
using LordetroSmartSolutions.Em2s.CodeAnalyzers.Annotations;

namespace Lordetro.Em2s.Application.Reporting.User
{
    public class DefaultReportDataSourceContentProvider : ReportDataSourceContentProvider<DefaultReportDataSource>
    {
        private readonly IEntityStore entityStore;
        private readonly ITimeSeriesDataContainerManager timeSeriesDataContainerManager;
        private readonly IDataSamplesCommentManager dataSamplesCommentManager;

        public DefaultReportDataSourceContentProvider(
            IEntityStore entityStore,
            ITimeSeriesDataContainerManager timeSeriesDataContainerManager,
            IDataSamplesCommentManager dataSamplesCommentManager)
        {
            this.entityStore = entityStore;
            this.timeSeriesDataContainerManager = timeSeriesDataContainerManager;
            this.dataSamplesCommentManager = dataSamplesCommentManager;
        }

        protected override Task<ReportTimeSeriesDescription> GetDescriptionAsync(DefaultReportDataSource dataSource,
            HierarchyNodeView reportNodeView, CancellationToken cancellationToken = new CancellationToken())
        {
            // The node is searched below the report node by the data source's Guid; a non-Guid id
            // throws here rather than producing an error description.
            HierarchyNodeView? node = Locate(dataSource, reportNodeView);
            Unit? reportUnit = GetReportUnit(dataSource);

            // A missing node, or a node whose entity is not a TimeSeriesBase<double>, yields an
            // error description instead of an exception; the report unit may be null.
            var description = node?.Node is EntityHierarchyNode { Entity: TimeSeriesBase<double> ts }
                ? ReportDataSourceHelper.CreateDefaultReportTimeSeriesDescription(node, ts.Quantity, reportUnit)
                : ReportTimeSeriesDescription.CreateErrorDescription();

            // All the work is synchronous, so a completed task is returned and the cancellation
            // token is not used.
            return Task.FromResult(description);
        }

        protected override async Task<IReadOnlyList<ReportTimeSeriesDataSample>> GetDataAsync(
            DefaultReportDataSource dataSource, ReportContentQuery query,
            CancellationToken cancellationToken = new CancellationToken())
        {
            // Unlike GetDescriptionAsync, a non-Guid id or an entity of another type throws
            // InvalidOperationException here.
            TimeSeriesBase<double> timeSeries = GetTimeSeries(dataSource);
            var dataSamples = new List<DataSample<double>>();

            // Previous, main and next samples are appended in that order so the list stays in time
            // order; GetComments takes its interval from the first and last entries and depends on
            // it.
            if (query.IncludePreviousData)
            {
                IReadOnlyCollection<DataSample<double>> previousData = await GetPreviousData(query, timeSeries, cancellationToken);
                dataSamples.AddRange(previousData);
            }

            IReadOnlyCollection<DataSample<double>> mainData = await GetMainData(query, timeSeries, cancellationToken);
            dataSamples.AddRange(mainData);

            if (query.IncludeNextData)
            {
                IReadOnlyCollection<DataSample<double>> nextData = await GetNextData(query, timeSeries, cancellationToken);
                dataSamples.AddRange(nextData);
            }

            // Returning early skips the report unit lookup and keeps GetComments from calling
            // First() on an empty collection.
            if (dataSamples.Count == 0)
            {
                return Array.Empty<ReportTimeSeriesDataSample>();
            }

            var reportUnit = GetReportUnit(dataSource);
            return await ConvertToReportingSamples(timeSeries, reportUnit, dataSamples, cancellationToken);
        }

        /// <summary>
        /// A retrieved sample from time series will always contains a clean/raw original value if we queried using Cleaned status.<br/>
        /// If user noticed a data error and sample was filled using Substitution, Copy status, user will be able to see the original value that was substituted.<br/>
        /// In the case, we want to show the user the ORIGINAL VALUE which is clean.
        /// </summary>
        /// <param name="sample">Sample to check.</param>
        /// <param name="value">Original clean value if any.</param>
        /// <returns><c>true</c> if a clean value exists else false.</returns>
        private static bool TryGetOriginalValue([NotMissing] DataSample<double> sample, out double? value)
        {
            // The fetched value is Raw, that mean user queried as raw or cleaned.
            if (sample.Status == DataSampleStatus.Raw)
            {
                // A sample fetched with Raw status is its own original, so its value is returned
                // directly.
                value = sample.Value;
                return true;
            }

            // The Raw original clean value exists as (+) alternative values.
            if (sample.RecordByStatus.Contains(DataSampleStatus.Raw))
            {
                // The raw record is one of the alternative records; if it is missing, the method
                // still returns true but with a null value.
                DataSampleRecord<double> rawRecord = sample.RecordByStatus[DataSampleStatus.Raw];
                value = rawRecord.IsMissing ? null : rawRecord.Value;
                return true;
            }

            // Without any raw record, the caller leaves OriginalValue null.
            value = null;
            return false;
        }

        private HierarchyNodeView? Locate(ReportDataSource dataSource, HierarchyNodeView reportParentNode)
        {
            var tsId = GetTimeSeriesId(dataSource);
            return reportParentNode.FindEntity(tsId);
        }

        private Unit? GetReportUnit(ReportDataSource dataSource)
        {
            Unit? reportUnit = null;
            // A null, blank or non-Guid ReportUnitId gives null rather than an error, and
            // conversion then falls back to the display unit.
            if (!string.IsNullOrWhiteSpace(dataSource.ReportUnitId)
             && Guid.TryParse(dataSource.ReportUnitId, out Guid unitId))
            {
                reportUnit = entityStore.GetEntity<Unit>(unitId);
            }

            return reportUnit;
        }

        private TimeSeriesBase<double> GetTimeSeries(ReportDataSource dataSource)
        {
            Guid tsId = GetTimeSeriesId(dataSource);
            // The as cast treats an entity of another type the same as a missing one, so both
            // throw the same exception.
            var timeSeries = entityStore.GetEntity(tsId) as TimeSeriesBase<double>;
            if (timeSeries is null)
            {
                throw new InvalidOperationException($"The time series '{tsId}' was not found.");
            }

            return timeSeries;
        }

        private Guid GetTimeSeriesId(ReportDataSource dataSource)
        {
            var rawTimeSeriesId = dataSource.Id;
            if (!Guid.TryParse(rawTimeSeriesId, out Guid tsId))
            {
                // The message embeds the raw id value itself, not the property name.
                throw new InvalidOperationException("DefaultReportDataSource only support Guid identifier in " + rawTimeSeriesId + " property.");
            }

            return tsId;
        }

        private async Task<IReadOnlyCollection<DataSample<double>>> GetPreviousData(ReportContentQuery query, TimeSeriesBase<double> ts,
            CancellationToken cancellationToken)
        {
            // For a window starting at 10:00:00, the query looks backward from 09:59:59 for a
            // single sample.
            var timeFrom = query.FromDate.AddSeconds(-1);

            var previousDataQuery = new InstantTimeSeriesQuery(timeFrom)
            {
                AfterTime = false,
                DataSampleCount = 1,
                IncludeRecordByStatus = true
            };

            // Update previous data sample query.
            if (query.Filter is ITimeSeriesReportDataFilter timeSeriesReportDataFilter)
            {
                // The filter receives both the report query and the default query and may return
                // an entirely different query.
                previousDataQuery = timeSeriesReportDataFilter.UpdatePreviousDataQuery(new UpdatePreviousDataQueryContext(query, previousDataQuery));
            }

            return await ts.GetDataSamplesAsync(previousDataQuery, cancellationToken);
        }

        private async Task<IReadOnlyCollection<DataSample<double>>> GetMainData(ReportContentQuery query, TimeSeriesBase<double> ts,
            CancellationToken cancellationToken)
        {
            // For a window 10:00 to 11:00, the interval runs from 10:00:00 to 10:59:59, so a
            // sample stamped exactly at 11:00:00 is left to GetNextData.
            var timeTo = query.ToDate.AddSeconds(-1);

            var mainDataQuery = new IntervalTimeSeriesQuery(query.FromDate, timeTo)
            {
                IncludeRecordByStatus = true
            };

            // Update main sample query.
            if (query.Filter is ITimeSeriesReportDataFilter timeSeriesReportDataFilter)
            {
                mainDataQuery = timeSeriesReportDataFilter.UpdateMainDataQuery(new UpdateMainDataQueryContext(query, mainDataQuery));
            }

            return await ts.GetDataSamplesAsync(mainDataQuery, cancellationToken);
        }

        private async Task<IReadOnlyCollection<DataSample<double>>> GetNextData(ReportContentQuery query, TimeSeriesBase<double> ts,
            CancellationToken cancellationToken)
        {
            // From ToDate, looking forward: the main interval ends just before it, so a sample
            // stamped exactly at ToDate is the next one.
            var timeFrom = query.ToDate;

            // Looks forward from ToDate for a single sample, with alternative records included so
            // an original value can be found.
            var nextDataQuery = new InstantTimeSeriesQuery(timeFrom)
            {
                AfterTime = true,
                DataSampleCount = 1,
                IncludeRecordByStatus = true
            };

            // Update next data sample query.
            if (query.Filter is ITimeSeriesReportDataFilter timeSeriesReportDataFilter)
            {
                nextDataQuery = timeSeriesReportDataFilter.UpdateNextDataQuery(new UpdateGetNextDataQueryContext(query, nextDataQuery));
            }

            return await ts.GetDataSamplesAsync(nextDataQuery, cancellationToken);
        }

        /// <summary>
        /// Converts an entity time series sample to a reporting one.
        /// </summary>
        /// <param name="timeSeries">The entity time series source.</param>
        /// <param name="reportUnit">The reporting unit.</param>
        /// <param name="samplesToConvert">The entity time series sample data sample to convert.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        private async Task<IReadOnlyList<ReportTimeSeriesDataSample>> ConvertToReportingSamples(
            TimeSeriesBase<double> timeSeries,
            Unit? reportUnit,
            IReadOnlyCollection<DataSample<double>> samplesToConvert, CancellationToken cancellationToken)
        {
            // Repeats the caller's empty check, because GetComments reads First() and Last() from
            // this collection.
            if (samplesToConvert.Count == 0)
            {
                return Array.Empty<ReportTimeSeriesDataSample>();
            }

            // Comments are fetched once for the whole span and then matched to each sample by
            // exact time.
            DataSamplesComments comments = await GetComments(timeSeries, samplesToConvert, cancellationToken);
            // An explicit report unit wins; otherwise the quantity's display unit is used, which
            // may itself be null.
            reportUnit ??= timeSeries.Quantity?.DisplayConfiguration?.DisplayUnit;

            var reportDataSamples = new List<ReportTimeSeriesDataSample>();

            foreach (var dataSample in samplesToConvert.Where(s => s != null))
            {
                // SingleOrDefault expects at most one comment time per sample time and throws if
                // it finds more; of that entry's comments, only the most recently updated one is
                // shown.
                DataSamplesCommentTime? commentTime = comments.Times.SingleOrDefault(t => t.Time == dataSample.Time);
                DataSamplesComment? comment = commentTime?.Comments.MaxBy(c => c.UpdatedDateTime);

                double? convertedValue = null;
                double? originalValue = null;

                // A missing sample keeps both values null and becomes a missing report sample at
                // the same time.
                if (!dataSample.IsMissing)
                {
                    convertedValue = timeSeries.Quantity.ConvertToAnotherUnit(reportUnit, dataSample.Value);

                    // If the raw value differs from the fetched value, it is converted separately;
                    // otherwise the converted value is reused so no second conversion runs.
                    if (TryGetOriginalValue(dataSample, out double? originalValueData))
                    {
                        // If the original "raw data" if it's not the same as converted value which is "clean" data.
                        originalValue = dataSample.Value != originalValueData
                            ? timeSeries.Quantity.ConvertToAnotherUnit(reportUnit, originalValueData)
                            : convertedValue;
                    }
                }

                // The value is copied into a new sample that holds the converted value, but
                // validity is still computed from the unconverted source sample.
                var reportDataSample = new ReportTimeSeriesDataSample(
                    dataSample: convertedValue is null
                        ? DataSample<double>.CreateMissing(dataSample.Time)
                        : dataSample.Create().WithValue(convertedValue.Value),
                    validity: ValidityStatusHelper.GetValidityStatus(dataSample))
                {
                    OriginalValue = originalValue,
                    Comment = comment?.Message
                };

                reportDataSamples.Add(reportDataSample);
            }

            return reportDataSamples;
        }

        private async Task<DataSamplesComments> GetComments(
            TimeSeriesBase<double> timeSeries,
            IReadOnlyCollection<DataSample<double>> samplesToConvert,
            CancellationToken cancellationToken)
        {
            TimeSeriesDataContainer dataContainer = await timeSeriesDataContainerManager.GetDefaultAsync(cancellationToken);
            // The comment interval spans from the first to the last sample's time, which assumes
            // the collection is in time order, as GetDataAsync builds it.
            DataSamplesCommentCriteria commentCriteria = new DataSamplesCommentCriteria(new IntervalTime(samplesToConvert.First().Time, samplesToConvert.Last().Time));

            return await dataSamplesCommentManager.FindAsync(dataContainer, timeSeries, commentCriteria, cancellationToken);
        }
    }
}
