/*
 * Collects the render entries for one configured report series, either a separator or a raw time
 * series with its aggregates, and registers each entry's samples with a timestamps collector
 * shared across the report. A caller first calls AddTimeSeries or AddSeparator and then
 * AddAggregatedTimeSeries for each aggregate, because AddTimeSeries replaces the list rather than
 * appending to it. Each entry gets a display path built from the metadata path, the unit symbol
 * and, for aggregates, a localized method name. GetTimeSeries hands the ordered entries to the
 * renderers.
 */
using System;
using System.Collections.Generic;

namespace Lordetro.Em2s.Application.Reporting.User
{
    internal class ReportBuildTimeSeries
    {
        /// <summary>
        /// One collector is passed to every builder of the same report, so the timestamps of all
        /// series end up in a single mapping.
        /// </summary>
        private readonly ReportTimeStampsCollector timestampsCollector;

        /// <summary>
        /// Ordered entries for rendering: replaced wholesale by AddTimeSeries and appended to by
        /// the separator and aggregate adders.
        /// </summary>
        private List<ReportTimeSeriesRendererContext> timeSeries;

        public ReportBuildTimeSeries(ReportTimeStampsCollector timestampsCollector)
        {
            this.timestampsCollector = timestampsCollector;
            timeSeries = new List<ReportTimeSeriesRendererContext>();
        }

        /// <summary>
        /// Builds the entry for the raw series and passes includeDate, the entry's key and the
        /// samples to the collector. AggregationIndex -1 is also used for separators, so it marks
        /// any entry that is not an aggregate.
        /// </summary>
        public void AddTimeSeries(ReportDataSource dataSource, ReportTimeSeriesDescription metadata, bool isError, bool includeDate,
            ReportTimeSeriesDisplayValueType displayValueType, bool includeDataComment, bool includeDataValidity, bool includeDataQuality,
            bool includePreviousData, bool includeNextData, bool includeTimeSeriesInfos, CellDataFormat cellDataFormat, IReadOnlyList<ReportTimeSeriesDataSample> values)
        {
            // Only dataSource is checked; metadata is dereferenced on the next line without a
            // check.
            if (dataSource is null)
                throw new ArgumentNullException(nameof(dataSource));

            var unitSymbol = metadata.UnitSymbol;
            var path = metadata.Path;
            // Example: path 'Plant/Flow' with unit 'm3' becomes 'Plant/Flow (m3)'. An empty or
            // whitespace-only unit leaves the path unchanged.
            if (!string.IsNullOrWhiteSpace(unitSymbol))
            {
                path += " (" + unitSymbol + ")";
            }
            // A new list drops any earlier entries, so the raw series always sits at index 0, and
            // the collector call below reads its key from there.
            timeSeries = new List<ReportTimeSeriesRendererContext>()
            {
                new ReportTimeSeriesRendererContext()
                {
                    DataSource = dataSource,
                    Metadata = metadata,
                    AggregationIndex = -1,
                    Name = metadata.Name,
                    IsError = isError,
                    Values = values,
                    Description = metadata.Description,
                    Path = path,
                    DisplayValueType = displayValueType,
                    IncludeDataComment = includeDataComment,
                    IncludeDataQuality = includeDataQuality,
                    IncludeDataValidity = includeDataValidity,
                    IncludeNextData = includeNextData,
                    IncludePreviousData = includePreviousData,
                    IncludeDate = includeDate,
                    IncludeTimeSeriesInfos = includeTimeSeriesInfos,
                    CellDataFormat = cellDataFormat
                }
            };
            timestampsCollector.ProcessTimeSeries(includeDate, timeSeries[0].TimeSeriesKey, values);
        }

        /// <summary>
        /// Adds a placeholder entry with no data source, no metadata and no values, and copies only
        /// the display flags from the given definition. A None display type becomes Confident; the
        /// flags that are not copied keep their defaults.
        /// </summary>
        public void AddSeparator(ReportTimeSeries reportTimeSeries)
        {
            timeSeries.Add(new ReportTimeSeriesRendererContext()
            {
                DataSource = null, Metadata = null!, AggregationIndex = -1, Values = [],
                DisplayValueType = (reportTimeSeries.DisplayValueType == ReportTimeSeriesDisplayValueType.None) ? ReportTimeSeriesDisplayValueType.Confident : reportTimeSeries.DisplayValueType,
                IncludeDate = reportTimeSeries.IncludeDate,
                IncludeDataQuality = reportTimeSeries.IncludeDataQuality,
                IncludeDataValidity = reportTimeSeries.IncludeDataValidity,
                IncludeDataComment = reportTimeSeries.IncludeDataComment
            });
        }

        /// <summary>
        /// Appends an aggregate after whatever the list already holds; index tells apart the
        /// aggregates of one series. Only the date flag and the cell format come from the caller:
        /// values always display as Confident and every other include flag is off.
        /// </summary>
        public void AddAggregatedTimeSeries(ReportDataSource dataSource, ReportTimeSeriesDescription metadata, int index, bool isError, bool includeDate, CellDataFormat cellDataFormat,
            ReportAggregationMethodType aggregationMethod, IReadOnlyList<ReportTimeSeriesDataSample> values)
        {
            var unitSymbol = metadata.UnitSymbol;
            var aggregationMethodName = GetAggregationMethodName(aggregationMethod);

            // Example: path P, method name N and unit 'kWh' give 'P (N - kWh)'; with no unit the
            // result is 'P (N)'.
            var aggregateName = metadata.Path + " (" + aggregationMethodName;
            if (!string.IsNullOrWhiteSpace(unitSymbol))
            {
                aggregateName += " - " + unitSymbol;
            }
            aggregateName += ")";

            timeSeries.Add(new ReportTimeSeriesRendererContext()
            {
                AggregationIndex = index,
                Name = metadata.Name + " - " + aggregationMethodName,
                Metadata = metadata,
                Description = null,
                Values = values,
                Path = isError ? string.Empty : aggregateName, // in case of error, we include the error message only once
                IsError = isError,
                DisplayValueType = ReportTimeSeriesDisplayValueType.Confident,
                IncludeDataComment = false,
                IncludeDataQuality = false,
                IncludeDataValidity = false,
                IncludeNextData = false,
                IncludePreviousData = false,
                IncludeDate = includeDate,
                IncludeTimeSeriesInfos = false,
                DataSource = dataSource,
                CellDataFormat = cellDataFormat,
                AggregationMethodType = aggregationMethod
            });
            // timeSeries[^1] is the entry appended just above.
            timestampsCollector.ProcessTimeSeries(includeDate, timeSeries[^1].TimeSeriesKey, values);
        }

        public IEnumerable<ReportTimeSeriesRendererContext> GetTimeSeries() => timeSeries;

        /// <summary>
        /// Maps each of the ten listed methods to its localized name. Any other value throws, and
        /// because the name is looked up first, AddAggregatedTimeSeries then fails before anything
        /// is appended.
        /// </summary>
        private static string GetAggregationMethodName(ReportAggregationMethodType method)
        {
            return method switch
            {
                ReportAggregationMethodType.Average => ReportingUIResources.ReportAggregationMethodType_Average,
                ReportAggregationMethodType.Maximum => ReportingUIResources.ReportAggregationMethodType_Maximum,
                ReportAggregationMethodType.Minimum => ReportingUIResources.ReportAggregationMethodType_Minimum,
                ReportAggregationMethodType.Sum => ReportingUIResources.ReportAggregationMethodType_Sum,
                ReportAggregationMethodType.Count => ReportingUIResources.ReportAggregationMethodType_Count,
                ReportAggregationMethodType.RectangleIntegral => ReportingUIResources.ReportAggregationMethodType_RectangleIntegral,
                ReportAggregationMethodType.TrapezoidalIntegral => ReportingUIResources.ReportAggregationMethodType_TrapezoidalIntegral,
                ReportAggregationMethodType.StandardDeviation => ReportingUIResources.ReportAggregationMethodType_StandardDeviation,
                ReportAggregationMethodType.Last => ReportingUIResources.ReportAggregationMethodType_Last,
                ReportAggregationMethodType.Median => ReportingUIResources.ReportAggregationMethodType_Median,
                _ => throw new ArgumentOutOfRangeException(nameof(method), method, null),
            };
        }
    }
}
