/*
 * Base for writing time-series reports into a workbook loaded from a template. It holds the render
 * parameters, the built series, the target save format and the reported period. It also holds a
 * map from each series key to the sorted timestamps its rows line up with. Its protected helpers
 * load the template with the report culture, add or empty sheets, write the generation and
 * interval dates, pair each series' samples with its group's timestamps and fill the metadata
 * sheet. Labels come from the reporting resources in the render culture. Dates are shown in the
 * render time zone with an Excel format built from that culture.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using Aspose.Cells;
using RallavikSystems.Em2s;

namespace Lordetro.Em2s.Application.Reporting.User;
internal class ReportTimeSeriesRender
{
    protected readonly ReportRenderParameter ReportRenderParameter;
    protected readonly List<ReportBuildTimeSeries> BuildTimeSeries;
    protected readonly SaveFormat SaveFormat;
    protected readonly FiniteIntervalTime Period;

    private readonly byte[] template;
    /// <summary>
    /// Series key to the sorted timestamps of its group. EnumerateSamples needs an entry here for
    /// each series it is given.
    /// </summary>
    private readonly Dictionary<string, DateTime[]> timeStampsMap;

    /// <summary>
    /// Protected, so only derived renderers create instances. The list, the map and the template
    /// array are kept as passed, so later changes by the caller are seen here.
    /// </summary>
    protected ReportTimeSeriesRender(ReportRenderParameter reportRenderParameter, Dictionary<string, DateTime[]> timeStampsMap, List<ReportBuildTimeSeries> buildTimeSeries,
        byte[] template, SaveFormat saveFormat, FiniteIntervalTime period)
    {
        this.ReportRenderParameter = reportRenderParameter;
        this.timeStampsMap = timeStampsMap;
        BuildTimeSeries = buildTimeSeries;
        Period = period;
        SaveFormat = saveFormat;
        this.template = template;
    }

    /// <summary>
    /// Sets a custom format of short date, a space and long time. For en-US, "M/d/yyyy" and
    /// "h:mm:ss tt" give "M/d/yyyy h:mm:ss AM/PM".
    /// </summary>
    protected static void ApplyDateTimeFormat(Cell cell, CultureInfo cultureInfo)
    {
        Style style = cell.GetStyle();
        // Excel number formats write the AM/PM designator as "AM/PM", not the .NET "tt", so the
        // pattern is rewritten before use as a custom cell format; the narrow no-break space that
        // ICU puts before the designator is not a literal Excel reads unquoted, so it becomes a space.
        style.Custom = (cultureInfo.DateTimeFormat.ShortDatePattern + " " + cultureInfo.DateTimeFormat.LongTimePattern.Replace("tt", "AM/PM")).Replace('\u202F', ' ');
        cell.SetStyle(style);
    }

    /// <summary>
    /// Returns a sheet with the given name and no cell content. The name check ignores case. A
    /// missing sheet is added, and an existing one keeps its place in the workbook but has its
    /// cells cleared.
    /// </summary>
    protected static Worksheet CreateOrClearWorksheet(Workbook workbook, string sheetName)
    {
        Worksheet result = null;

        if (!workbook.Worksheets.Any(elt => elt.Name.Equals(sheetName, StringComparison.OrdinalIgnoreCase)))
            result = workbook.Worksheets.Add(sheetName);
        else
        {
            result = workbook.Worksheets[sheetName];
            result.Cells.Clear();
        }

        return result;
    }

    /// <summary>
    /// Each call reads the template bytes through a new stream, so the template array is never
    /// written and every report starts from the same content. Setting the workbook culture makes
    /// Aspose format and read values with the report culture.
    /// </summary>
    protected Workbook CreateWorkbookFromTemplate(CultureInfo reportCulture)
    {
        using MemoryStream templateFile = new(template);

        templateFile.Position = 0L;
        Workbook workbook = new(templateFile)
                            {
                                Settings = { CultureInfo = reportCulture },
                            };

        // The stream is disposed when the method returns, after the workbook constructor has read
        // it.
        return workbook;
    }

    /// <summary>
    /// Writes the generation label and time, then the interval start and end. Each time is
    /// converted into the render time zone and given the culture's date-time format. Only the
    /// generation row depends on compatibleV1; the interval cells sit at the same place in both
    /// layouts.
    /// </summary>
    protected void ApplyWorksheetHeader(Worksheet dataWorksheet, FiniteIntervalTime period, bool compatibleV1)
    {
        int row = compatibleV1 ? ReportConstants.Worksheet.Data.GenerationDateRowV1 : ReportConstants.Worksheet.Data.GenerationDateRow;

        string generationTimestamp = GetResource("GenerationTimestamp");

        dataWorksheet.Cells[row, ReportConstants.Worksheet.Data.GenerationDateLabelColumn].PutValue(generationTimestamp);
        Cell cell = dataWorksheet.Cells[row, ReportConstants.Worksheet.Data.GenerationDateColumn];
        // The generation time is UTC now converted to the render zone, so it shows that zone's
        // wall-clock time.
        cell.PutValue(TimeZoneInfo.ConvertTime(DateTime.UtcNow, ReportRenderParameter.TimeZoneInfo));
        ApplyDateTimeFormat(cell, ReportRenderParameter.Culture);

        cell = dataWorksheet.Cells[ReportConstants.Worksheet.Data.IntervalStartRow, ReportConstants.Worksheet.Data.IntervalStartColumn];
        // ConvertTime chooses the source zone from the DateTime Kind. A UTC bound converts from
        // UTC, while an Unspecified or Local bound converts from the machine's local zone.
        cell.PutValue(TimeZoneInfo.ConvertTime(period.Start, ReportRenderParameter.TimeZoneInfo));
        ApplyDateTimeFormat(cell, ReportRenderParameter.Culture);

        cell = dataWorksheet.Cells[ReportConstants.Worksheet.Data.IntervalEndRow, ReportConstants.Worksheet.Data.IntervalEndColumn];
        cell.PutValue(TimeZoneInfo.ConvertTime(period.End, ReportRenderParameter.TimeZoneInfo));
        ApplyDateTimeFormat(cell, ReportRenderParameter.Culture);
    }

    /// <summary>
    /// Yields one pair per timestamp of the series' group, not per sample of its own. Every series
    /// in a group therefore yields the same number of rows.
    /// </summary>
    protected IEnumerable<(DateTime date, ReportTimeSeriesDataSample value)> EnumerateSamples(ReportTimeSeriesRendererContext timeSeries)
    {
        // Samples are keyed by time, and two samples of one series with the same time make
        // ToDictionary throw ArgumentException.
        Dictionary<DateTime, ReportTimeSeriesDataSample> samples = timeSeries.Values.ToDictionary(ts => ts.Time);

        // A time with no sample in this series pairs with null. For example, group times t1, t2,
        // t3 and samples at t1 and t3 yield (t1, s1), (t2, null), (t3, s3). The map is read when
        // the method is called, so a missing key throws KeyNotFoundException at once, although the
        // pairs themselves are produced lazily.
        return timeStampsMap[timeSeries.TimeSeriesKey].Select(time => (time, samples.TryGetValue(time, out ReportTimeSeriesDataSample value)
                                                                                 ? value
                                                                                 : null));
    }

    /// <summary>
    /// Uses the render culture for the shared static lookup.
    /// </summary>
    protected string GetResource(string key) => GetResource(key, ReportRenderParameter.Culture);

    /// <summary>
    /// Writes ten label rows into column 0 starting at row 2. Each rendered value of each series
    /// then gets its own column from column 1 onward, with the same ten fields in the same rows.
    /// </summary>
    protected void FillHeaderWorksheet(Worksheet headerWorksheet, CancellationToken cancellationToken)
    {
        int startRow = 2;

        // The first row names a variable path in V1-compatible output and a variable name
        // otherwise, matching what AppendColumn writes below it.
        headerWorksheet.Cells[startRow++, 0].Value = GetResource(ReportRenderParameter.IsCompatibleV1
                                                                     ? "RowHeaderVariablePath"
                                                                     : "RowHeaderVariableName");
        headerWorksheet.Cells[startRow++, 0].Value = GetResource("RowHeaderVariableDescription");
        headerWorksheet.Cells[startRow++, 0].Value = GetResource("RowHeaderVariableMnemonic");
        headerWorksheet.Cells[startRow++, 0].Value = GetResource("RowHeaderVariableType");
        headerWorksheet.Cells[startRow++, 0].Value = GetResource("RowHeaderVariableQuantity");
        headerWorksheet.Cells[startRow++, 0].Value = GetResource("RowHeaderVariableUnit");
        headerWorksheet.Cells[startRow++, 0].Value = GetResource("RowHeaderVariableParentName");
        headerWorksheet.Cells[startRow++, 0].Value = GetResource("RowHeaderVariableParentType");
        headerWorksheet.Cells[startRow++, 0].Value = GetResource("RowHeaderVariableParentMnemonic");
        // The last label row is 11, with no increment, since AppendColumn resets startRow for each
        // column.
        headerWorksheet.Cells[startRow, 0].Value = GetResource("RowHeaderVariableIdentifier");

        // The next free column. AppendColumn moves it on, and so do date gaps and series without a
        // data source.
        int index = 1;

        // Flattens all built series into their renderer contexts, in build order.
        IEnumerable<ReportTimeSeriesRendererContext> ts = BuildTimeSeries.SelectMany(builtTimeSeries => builtTimeSeries.GetTimeSeries());

        foreach (ReportTimeSeriesRendererContext series in ts)
        {
            cancellationToken.ThrowIfCancellationRequested();
            // A local function that captures series, index and startRow. Each call fills one
            // column and moves index to the next.
            void AppendColumn(string sourceType)
            {
                // A column past the last one of the format is left out, as on the data sheet.
                if (index >= ReportRenderParameter.MaxWorksheetColumnLimitation)
                    return;

                // Starts again at row 2 so each value lines up with its label.
                startRow = 2;
                // For example, "Plant\Line1\Temp" becomes "Plant > Line1 > Temp".
                string path = series.Metadata.Path.Replace("\\", " > ");

                headerWorksheet.Cells[startRow++, index].Value = ReportRenderParameter.IsCompatibleV1
                                                                     ? path
                                                                     : series.Metadata.Name;
                headerWorksheet.Cells[startRow++, index].Value = series.Metadata.Description;
                headerWorksheet.Cells[startRow++, index].Value = series.Metadata.Mnemonic;
                headerWorksheet.Cells[startRow++, index].Value = sourceType;
                headerWorksheet.Cells[startRow++, index].Value = series.Metadata.Quantity;
                headerWorksheet.Cells[startRow++, index].Value = series.Metadata.UnitSymbol;
                headerWorksheet.Cells[startRow++, index].Value = series.Metadata.Parent?.Name;
                headerWorksheet.Cells[startRow++, index].Value = series.Metadata.Parent?.TypeName?.GetValue(ReportRenderParameter.Culture);
                headerWorksheet.Cells[startRow++, index].Value = series.Metadata.Parent?.Mnemonic;
                // The data source id fills the last row. Index moves only here, so once the column
                // limit is reached every later call leaves index where it is.
                headerWorksheet.Cells[startRow++, index++].Value = series.DataSource.Id;
            }
                
            // A null series, or one without a data source, writes nothing but still uses up one
            // column in the else branch.
            if (series?.DataSource is not null)
            {
                // Leaves one empty column before a series that includes a date, except at column
                // 1. For example, a Both series with a date fills columns 1 and 2. A following
                // aggregated series with a date then skips column 3 and is written at column 4.
                if (index > 1 && series.IncludeDate)
                    index++;

                // A negative aggregation index means raw values. Both gives a Confident column
                // followed by an Original column, and any other type gives one column labelled
                // with that type.
                if (series.AggregationIndex < 0)
                {
                    if (series.DisplayValueType is ReportTimeSeriesDisplayValueType.Both)
                    {
                        AppendColumn(ValueTypeResources[ReportTimeSeriesDisplayValueType.Confident](ReportRenderParameter.Culture));
                        AppendColumn(ValueTypeResources[ReportTimeSeriesDisplayValueType.Original](ReportRenderParameter.Culture));
                    }
                    else
                    {
                        AppendColumn(ValueTypeResources[series.DisplayValueType](ReportRenderParameter.Culture));
                    }
                }
                else if (series.AggregationMethodType is { } method)
                {
                    // An aggregated series gets one column labelled with its method name.
                    AppendColumn(AggregationMethodTypeResources[method](ReportRenderParameter.Culture));
                }
                else
                {
                        // An aggregated series without a method type still gets a column, with an
                        // empty type label.
                        AppendColumn(string.Empty);
                }
            } 
            else
                index++;
        }
    }

    #region static resources

    /// <summary>
    /// Localized labels per display value type. The culture is applied at call time, so one static
    /// table serves any report culture. Both has no entry because FillHeaderWorksheet splits it
    /// into Confident and Original.
    /// </summary>
    private static readonly Dictionary<ReportTimeSeriesDisplayValueType, Func<CultureInfo, string>> ValueTypeResources = new()
                                                                                                                    {
                                                                                                                        [ReportTimeSeriesDisplayValueType.None] = culture => GetResource("ReportTimeSeriesDisplayValueType_None", culture),
                                                                                                                        [ReportTimeSeriesDisplayValueType.Confident] = culture => GetResource("ReportTimeSeriesDisplayValueType_Confident", culture),
                                                                                                                        [ReportTimeSeriesDisplayValueType.Original] = culture => GetResource("ReportTimeSeriesDisplayValueType_Original", culture)
                                                                                                                    };
        
    /// <summary>
    /// Localized labels per aggregation method. A method missing from this table makes the indexer
    /// throw KeyNotFoundException.
    /// </summary>
    private static readonly Dictionary<ReportAggregationMethodType, Func<CultureInfo, string>> AggregationMethodTypeResources = new()
                                                                                                                               {
                                                                                                                                   [ReportAggregationMethodType.Average] = culture => GetResource("ReportAggregationMethodType_Average", culture),
                                                                                                                                   [ReportAggregationMethodType.Maximum] = culture => GetResource("ReportAggregationMethodType_Maximum", culture),
                                                                                                                                   [ReportAggregationMethodType.Minimum] = culture => GetResource("ReportAggregationMethodType_Minimum", culture),
                                                                                                                                   [ReportAggregationMethodType.Sum] = culture => GetResource("ReportAggregationMethodType_Sum", culture),
                                                                                                                                   [ReportAggregationMethodType.Count] = culture => GetResource("ReportAggregationMethodType_Count", culture),
                                                                                                                                   [ReportAggregationMethodType.RectangleIntegral] = culture => GetResource("ReportAggregationMethodType_RectangleIntegral", culture),
                                                                                                                                   [ReportAggregationMethodType.TrapezoidalIntegral] = culture => GetResource("ReportAggregationMethodType_TrapezoidalIntegral", culture),
                                                                                                                                   [ReportAggregationMethodType.StandardDeviation] = culture => GetResource("ReportAggregationMethodType_StandardDeviation", culture),
                                                                                                                                   [ReportAggregationMethodType.Last] = culture => GetResource("ReportAggregationMethodType_Last", culture),
                                                                                                                                   [ReportAggregationMethodType.Median] = culture => GetResource("ReportAggregationMethodType_Median", culture)
                                                                                                                               };


    /// <summary>
    /// ResourceManager.GetString falls back through parent cultures and returns null for an unknown
    /// key, so a missing resource writes null into the cell.
    /// </summary>
    private static string GetResource(string key, CultureInfo culture) => ReportingUIResources.ResourceManager.GetString(key, culture);

    #endregion
}
