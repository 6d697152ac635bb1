/*
 * Turns report generation parameters into a data source object whose synchronous methods fetch
 * time series samples and hierarchy entities for a report. CreateAsync wraps the parameters
 * together with the factory itself, and the nested QueryDataSource reads the factory's private
 * dependencies through that reference. Each sample method builds a query record;
 * GetDataSamplesAsync then resolves the scalar data source for an entity and series name, reads it
 * over the report period and converts the samples into report samples with local times and
 * resource-based labels. Several such results can be merged onto one shared timeline, and child or
 * descendant nodes are wrapped as report entities.
 */
using System.Collections;

using RallavikSystems.Em2s.Hierarchies;

using Lordetro.Em2s.Application.Entities.Templating;
using Lordetro.Em2s.Application.TimeSeries;
using Lordetro.Em2s.Application.Web.API.Abstractions.TimeSeries;

namespace Lordetro.Em2s.Application.Reporting.Dynamic;

public class QueryDataSourceFactory : IDynamicReportDataSourceFactory
{
    /// <summary>
    /// These fields are private, yet the nested QueryDataSource reads them through its services
    /// reference, which a nested type may do with its enclosing type's private members.
    /// </summary>
    private readonly IHierarchyTemplatingQueryService hierarchyQueryService;
    private readonly IDynamicReportEntityFactory dynamicReportEntityFactory;
    private readonly ITimeService timeService;
    private readonly DataSourceContextFactory dataSourceContextFactory;

    public QueryDataSourceFactory(
        IHierarchyTemplatingQueryService hierarchyQueryService,
        IDynamicReportEntityFactory dynamicReportEntityFactory,
        ITimeService timeService,
        DataSourceContextFactory dataSourceContextFactory)
    {
        this.hierarchyQueryService = hierarchyQueryService;
        this.dynamicReportEntityFactory = dynamicReportEntityFactory;
        this.timeService = timeService;
        this.dataSourceContextFactory = dataSourceContextFactory;
    }

    public Task<object> CreateAsync(
        DynamicReportGenerationParameters parameters,
        CancellationToken cancellationToken = default)
    {
        // No asynchronous work happens here; the completed task carries a new data source bound to
        // these parameters and to this factory's dependencies, typed only as object.
        return Task.FromResult<object>(new QueryDataSource(parameters, this));
    }

    /// <summary>
    /// Every public method comes in two overloads: one targets the report's selected entity from
    /// the parameters, the other the entity passed in. All of them block on asynchronous calls
    /// through AsyncHelper.RunSynchronously and return only once the data is ready.
    /// </summary>
    public class QueryDataSource
    {
        private readonly DynamicReportGenerationParameters parameters;
        private readonly QueryDataSourceFactory services;

        public QueryDataSource(DynamicReportGenerationParameters parameters,
            QueryDataSourceFactory services)
        {
            this.parameters = parameters;
            this.services = services;
        }

        public DynamicReportDataSourceResult GetDataSamples(string timeSeriesName)
        {
            // Plain samples: neither flag is set, so invalid samples are dropped and no boundary
            // values are added.
            var query = new DynamicReportDataSamplesQuery(
                parameters.EntityNode,
                timeSeriesName);

            return AsyncHelper.RunSynchronously(() => GetDataSamplesAsync(query));
        }

        public DynamicReportDataSourceResult GetDataSamples(
            IDynamicReportEntity entity,
            string timeSeriesName)
        {
            var query = new DynamicReportDataSamplesQuery(
                entity.EntityNode,
                timeSeriesName);

            return AsyncHelper.RunSynchronously(() => GetDataSamplesAsync(query));
        }

        public DynamicReportDataSourceResult GetThresholdDataSamples(string timeSeriesName)
        {
            // The threshold flag changes only how the fetched samples are shaped afterwards, not
            // which data is read.
            var query = new DynamicReportDataSamplesQuery(
                parameters.EntityNode,
                timeSeriesName,
                Threshold: true);

            return AsyncHelper.RunSynchronously(() => GetDataSamplesAsync(query));
        }

        public DynamicReportDataSourceResult GetThresholdDataSamples(
            IDynamicReportEntity entity,
            string timeSeriesName)
        {
            var query = new DynamicReportDataSamplesQuery(
                entity.EntityNode,
                timeSeriesName,
                Threshold: true);

            return AsyncHelper.RunSynchronously(() => GetDataSamplesAsync(query));
        }

        public DynamicReportDataSourceResult GetForecastDataSamples(string timeSeriesName)
        {
            // The forecast flag switches the interval query to forecast samples; those samples are
            // then shaped like plain ones.
            var query = new DynamicReportDataSamplesQuery(
                parameters.EntityNode,
                timeSeriesName,
                Forecast: true);

            return AsyncHelper.RunSynchronously(() => GetDataSamplesAsync(query));
        }

        public DynamicReportDataSourceResult GetForecastDataSamples(
            IDynamicReportEntity entity,
            string timeSeriesName)
        {
            var query = new DynamicReportDataSamplesQuery(
                entity.EntityNode,
                timeSeriesName,
                Forecast: true);

            return AsyncHelper.RunSynchronously(() => GetDataSamplesAsync(query));
        }

        public DynamicReportMergedDataSourceResult MergeDataSamples(
            params DynamicReportDataSourceResult[] timeSeriesSamples)
        {
            return InternalMergeDataSamples(timeSeriesSamples);
        }

        /// <summary>
        /// Accepts an untyped sequence; OfType keeps only DynamicReportDataSourceResult elements,
        /// so nulls and items of other types are skipped instead of raising an error.
        /// </summary>
        public DynamicReportMergedDataSourceResult MergeDataSamples(
            IEnumerable timeSeriesSamples)
        {
            return InternalMergeDataSamples(timeSeriesSamples.OfType<DynamicReportDataSourceResult>());
        }

        /// <summary>
        /// The discriminator defaults to an empty string and reaches the hierarchy query unchanged;
        /// the nodes found are then turned into report entities by the entity factory.
        /// </summary>
        public IReadOnlyCollection<IDynamicReportEntity> GetChildren(
            string entityTypeName, string discriminator = "")
        {
            return AsyncHelper.RunSynchronously(async () =>
            {
                var entityNodes = await services.hierarchyQueryService.GetChildrenAsync(
                    parameters.EntityNode, entityTypeName, discriminator);

                return await services.dynamicReportEntityFactory.CreateAsync(entityNodes);
            });
        }

        public IReadOnlyCollection<IDynamicReportEntity> GetChildren(
            IDynamicReportEntity entity, string entityTypeName, string discriminator = "")
        {
            return AsyncHelper.RunSynchronously(async () =>
            {
                var entityNodes = await services.hierarchyQueryService.GetChildrenAsync(
                    entity.EntityNode, entityTypeName, discriminator);

                return await services.dynamicReportEntityFactory.CreateAsync(entityNodes);
            });
        }

        /// <summary>
        /// Works like GetChildren but asks the hierarchy query for descendants instead of direct
        /// children.
        /// </summary>
        public IReadOnlyCollection<IDynamicReportEntity> GetDescendants(
            string entityTypeName, string discriminator = "")
        {
            return AsyncHelper.RunSynchronously(async () =>
            {
                var entityNodes = await services.hierarchyQueryService.GetDescendantsAsync(
                    parameters.EntityNode, entityTypeName, discriminator);

                return await services.dynamicReportEntityFactory.CreateAsync(entityNodes);
            });
        }

        public IReadOnlyCollection<IDynamicReportEntity> GetDescendants(
            IDynamicReportEntity entity, string entityTypeName, string discriminator = "")
        {
            return AsyncHelper.RunSynchronously(async () =>
            {
                var entityNodes = await services.hierarchyQueryService.GetDescendantsAsync(
                    entity.EntityNode, entityTypeName, discriminator);

                return await services.dynamicReportEntityFactory.CreateAsync(entityNodes);
            });
        }

        private async Task<DynamicReportDataSourceResult> GetDataSamplesAsync(
            DynamicReportDataSamplesQuery query)
        {
            var tsSource = await services.hierarchyQueryService.GetScalarDataSourceAsync(
                query.EntityNode, query.TimeSeriesName);

            // With no scalar source for this entity and series name, the shared Empty result is
            // returned and nothing is read.
            if (tsSource == null)
            {
                return DynamicReportDataSourceResult.Empty;
            }

            // The context uses the report's application time and the selected entity's id from the
            // parameters, even when the query targets another entity.
            var context = services.dataSourceContextFactory.Create(
                parameters.Period.ApplicationTime,
                parameters.EntityNode.Id);

            // Every query reads the same interval: the report period from its start time to its
            // end time.
            var queryOptions = new DataSourceIntervalQuery(
                parameters.Period.StartTime, parameters.Period.EndTime);

            if (query.Forecast)
            {
                queryOptions.DataSamplesType = DataSamplesType.Forecast;
            }

            var dsResult = await tsSource.GetDataAsync(context, queryOptions);

            return BuildDataSourceResult(query.EntityNode, dsResult, query.Threshold);
        }

        private DynamicReportDataSourceResult BuildDataSourceResult(
            EntityHierarchyNode entityNode,
            DoubleDataSamplesRange dsResult,
            bool threshold)
        {
            // The threshold flag picks the shaping: plain samples drop invalid values, threshold
            // samples are clipped to the period and get boundary values.
            var dataSamples = !threshold
                ? BuildDataSamples(dsResult)
                : BuildThresholdDataSamples(dsResult);

            // The metadata combines the series fields returned by the source with the name of the
            // queried entity node.
            return new DynamicReportDataSourceResult(
                new DynamicReportTimeSeriesInformation(
                    dsResult.TimeSeriesInformation.Id,
                    dsResult.TimeSeriesInformation.Name,
                    dsResult.TimeSeriesInformation.Description,
                    entityNode.Name,
                    dsResult.TimeSeriesInformation.Path,
                    dsResult.TimeSeriesInformation.DisplayUnit),
                dataSamples);
        }

        private IReadOnlyList<DynamicReportDataSample> BuildDataSamples(
            DoubleDataSamplesRange dsResult)
        {
            if (dsResult.Data.Length == 0)
            {
                return Array.Empty<DynamicReportDataSample>();
            }

            // Capacity matches the input length, the most this list can hold; only valid samples
            // are added, in source order, with no clipping to the period.
            var result = new List<DynamicReportDataSample>(dsResult.Data.Length);

            foreach (var sample in dsResult.Data)
            {
                if (sample.IsValid)
                {
                    var formatted = BuildDataSample(sample);
                    result.Add(formatted);
                }
            }

            return result;
        }

        /// <summary>
        /// Shapes samples as a stepped line clipped to the report period, keeping invalid samples
        /// too. Example with period 10:00 to 12:00 and samples 9:00=5, 10:30=7, 11:00=8, 13:00=9:
        /// 9:00 is remembered, then 10:30 first adds 5 at 10:00 and then 7, 11:00 adds 8, 13:00
        /// stops the loop, and 8 is added at 12:00, giving 10:00=5, 10:30=7, 11:00=8, 12:00=8.
        /// </summary>
        private IReadOnlyList<DynamicReportDataSample> BuildThresholdDataSamples(
            DoubleDataSamplesRange dsResult)
        {
            if (dsResult.Data.Length == 0)
            {
                return Array.Empty<DynamicReportDataSample>();
            }

            var result = new List<DynamicReportDataSample>(dsResult.Data.Length + 1);

            // Holds the last sample before the start while scanning, then the last sample added;
            // the boundary steps after the loop depend on it.
            FormattedDataSample<double> previousSample = null;

            foreach (var sample in dsResult.Data)
            {
                // Skip values before the start time but save the last one for later.
                if (sample.Time < parameters.Period.StartTime)
                {
                    previousSample = sample;
                    continue;
                }

                // Exit once the sample is after the end time.
                if (sample.Time > parameters.Period.EndTime)
                {
                    break;
                }

                // If this is the first sample but the actual time is before the beginning of the
                // interval, we need to create an artificial value just before the start time.
                if (result.Count == 0 && previousSample != null &&
                    sample.Time != parameters.Period.StartTime)
                {
                    var fromSample = BuildDataSample(
                        previousSample, parameters.Period.StartTime);

                    result.Add(fromSample);
                }

                var toSample = BuildDataSample(sample);

                result.Add(toSample);

                previousSample = sample;
            }

            // Out of range.
            if (previousSample == null)
            {
                // This happens only when the very first sample already lies after the end time,
                // since any earlier sample would have been stored.
                return Array.Empty<DynamicReportDataSample>();
            }

            // If there are no samples for the range, we need to create an artificial one
            // at the start of the range if the last sample is outside the range.
            if (result.Count == 0 && previousSample.Time < parameters.Period.StartTime)
            {
                // Example: a single sample at 9:00 with value 5 and period 10:00 to 12:00 gives 5
                // at 10:00 here, and 5 at 12:00 in the next step.
                var fromSample = BuildDataSample(
                    previousSample, parameters.Period.StartTime);

                result.Add(fromSample);
            }

            // We need an additional element after the last sample the reach the end even
            // though the rest of the time we will be missing values.
            if (previousSample.Time < parameters.Period.EndTime)
            {
                // This also runs after the loop broke on a late sample, because previousSample
                // then still holds the last sample inside the period; a sample exactly at the end
                // time adds nothing.
                var toSample = BuildDataSample(
                    previousSample, parameters.Period.EndTime);

                result.Add(toSample);
            }

            return result;
        }

        /// <summary>
        /// The optional time replaces only the timestamp, so a boundary copy keeps the source
        /// sample's value, quality, status and validity. The time is converted to local through the
        /// time service, and a missing sample yields a null value. Quality and validity labels are
        /// looked up in the resources by a key built from the enum name, giving null when no such
        /// key exists; the status label comes from the status itself.
        /// </summary>
        private DynamicReportDataSample BuildDataSample(FormattedDataSample<double> sample,
            DateTime? sampleTime = default)
        {
            var validityStatus = ValidityStatusHelper.GetValidityStatus(sample);

            return new DynamicReportDataSample
            {
                Time = services.timeService.ConvertTimeToLocal(
                    sampleTime ?? sample.Time),
                Value = !sample.IsMissing ? sample.Value : null,
                Quality = new DynamicReportDataSampleStateMetadata(
                    Value: sample.Quality.ToString(),
                    Label: ReportingUIResources.ResourceManager.GetString(
                        $"DataSampleQuality_{sample.Quality}")),
                Status = new DynamicReportDataSampleStateMetadata(
                    Value: sample.Status.ToString(),
                    Label: sample.Status.Name),
                Validity = new DynamicReportDataSampleStateMetadata(
                    Value: validityStatus.ToString(),
                    Label: ReportingUIResources.ResourceManager.GetString(
                        $"DataSampleValidityStatus_{validityStatus}"))
            };
        }

        private DynamicReportMergedDataSourceResult InternalMergeDataSamples(
            IEnumerable<DynamicReportDataSourceResult> timeSeries)
        {
            // Null results and results whose Exists is false are dropped; the order of the rest
            // fixes the column order of the merge and of the metadata list.
            var tsList = timeSeries.Where(ts => ts?.Exists ?? false).ToList();

            // Collects each sample time across the kept series once, in ascending order; grouping
            // by the time removes duplicates.
            var dates = tsList
                .SelectMany(t => t)
                .Select(d => d.Time)
                .GroupBy(d => d)
                .Select(g => g.Key)
                .OrderBy(g => g)
                .ToList();

            var columnsCount = tsList.Count;

            // Makes one row per distinct time, each with one cell per kept series; a cell stays
            // null where its series has no sample at that time. Example: series A at 10:00 and
            // 11:00 and series B at 11:00 and 12:00 give 10:00 [A, null], 11:00 [A, B], 12:00
            // [null, B].
            var merge = dates
                .Select(t => (Time: t, Series: new DynamicReportDataSample[columnsCount]))
                .ToDictionary(t => t.Time);

            var seriesIndex = 0;

            foreach (var series in tsList)
            {
                foreach (var sample in series)
                {
                    // Each sample time is a key because the keys come from these same samples; a
                    // series with two samples at one time keeps the later one.
                    merge[sample.Time].Series[seriesIndex] = sample;
                }

                seriesIndex++;
            }

            var data = merge.Values
                .Select(ds => new DynamicReportMergedDataSample(ds.Time, ds.Series))
                .ToList();

            var metadata = tsList
                .Select(ts => ts.Metadata)
                .ToList();

            return new DynamicReportMergedDataSourceResult(data, metadata);
        }

        /// <summary>
        /// The internal query shape; Threshold and Forecast default to false, and each sample
        /// method sets at most one of them.
        /// </summary>
        private record DynamicReportDataSamplesQuery(
            EntityHierarchyNode EntityNode,
            string TimeSeriesName,
            bool Threshold = false,
            bool Forecast = false)
        {
            public EntityHierarchyNode EntityNode { get; init; } = EntityNode;
            public string TimeSeriesName { get; init; } = TimeSeriesName;
            public bool Threshold { get; init; } = Threshold;
            public bool Forecast { get; init; } = Forecast;
        }
    }
}
