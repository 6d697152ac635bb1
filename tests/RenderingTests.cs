/*
 * Renders saved reports through the dependency-injection container and reads the produced files
 * back with NPOI, PdfPig or plain XML to check their content. Each test builds a fresh TestHost
 * and TestWorkspace, then saves a ReportCreationRequest built by Request and Series. It then
 * either renders that request with RenderAsync, which saves and renders in one step, or renders an
 * id it saved itself. Data, At and Text turn a Data sheet into pipe-joined strings so one
 * assertion can compare many cells, and ReadText does the same for every output format. Template
 * builds an in-memory xlsx whose Summary sheet sums data cells; it serves both as an attachment
 * and as a library template.
 */
using System.Globalization;
using System.IO.Compression;
using System.Text;
using System.Xml.Linq;
using Lordetro.Em2s.Application.Hierarchy;
using Microsoft.Extensions.DependencyInjection;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using RallavikSystems.Em2s.TimeSeries;
using UglyToad.PdfPig;
using Display = Lordetro.Em2s.Application.Reporting.User.ReportTimeSeriesDisplayValueType;

namespace Lordetro.Em2s.Application.Reporting.Tests;

public class RenderingTests
{
    /// <summary>
    /// Report dates: March1 is the workspace's start and March2 one day after it. Tests pass one of
    /// them as the date whose period is rendered.
    /// </summary>
    private static readonly DateTime March1 = TestWorkspace.Start, March2 = March1.AddDays(1);

    [Theory]
    [InlineData(".xlsx")]
    [InlineData(".xlsm")]
    [InlineData(".xls")]
    [InlineData(".csv")]
    [InlineData(".ods")]
    [InlineData(".pdf")]
    public async Task RendersEachFormatThroughTheContainer(string extension)
    {
        using var host = new TestHost();
        var ws = new TestWorkspace(host);

        // Renders the day of March2 with a dated Flow series and an undated Power series; the file
        // name checked below joins the report name and the rendered day.
        var result = await RenderAsync(host, Request(ws, ReportPeriodType.Day, [Series(ws.Flow, date: true), Series(ws.Power)]), March2, extension);

        // ReadText flattens every format into rows of pipe-joined cells, so the same patterns fit
        // all six. The \W+ in them skips whatever separates cells in each format, such as CSV
        // delimiters or PDF word spacing.
        var text = ReadText(result.Content, extension);
        Assert.Equal("R_2024-03-02" + extension, result.FileName);
        Assert.Matches(@"3/2/2024 12:00:00 AM\W+Generation Timestamp\W+\d+/\d+/\d{4} \d+:\d\d:\d\d [AP]M", text);
        Assert.Matches(@"3/3/2024 12:00:00 AM\W+Flow\W+Power\W+Site\\Flow \(m3/h\)\W+Site\\Power \(W\)", text);
        Assert.Matches(@"3/2/2024 4:00:00 AM\W+4\W+14,000\.00", text);
        // The hole in Flow at 5:00 is shown as the word Missing, while Power still has its value
        // on that row.
        Assert.Matches(@"3/2/2024 5:00:00 AM\W+Missing\W+15,000\.00", text);
    }

    [Theory]
    [InlineData(Display.None, "", "")]
    [InlineData(Display.Original, "Raw Data|", "2|")]
    [InlineData(Display.Confident, "Final Data|", "99|")]
    [InlineData(Display.Both, "Final Data|Raw Data|", "99|2|")]
    public async Task PlacesTheColumnsOfEachDisplayTypeInBothLayouts(Display display, string valueHeaders, string values)
    {
        using var host = new TestHost();
        var ws = new TestWorkspace(host);
        // One sample at 02:00 carries a substituted value of 99 and a raw record of 2, so the
        // display types can be told apart: Original shows 2, Confident shows 99 and Both shows 99
        // then 2.
        ws.Flow.AddSamples(new DataSample<double>(March1.AddHours(2), 99, DataSampleStatus.Substitution, DataSampleQuality.Estimated) { RecordByStatus = { new(DataSampleStatus.Raw, 2) } });
        var template = await host.Get<IReportAttachmentService>().SaveAsync("inline.xlsx", Template(), default);
        ReportTimeSeriesCreationRequest[] series =
            [new() { DataSource = Source(ws.Flow), IncludeDate = true, DisplayValueType = display, IncludeDataValidity = true, IncludeDataQuality = true, IncludeDataComment = true, Aggregations = [] }];
        // Header row and 02:00 row expected for the chosen display type; width is the number of
        // cells per row, for example 4 for None and 6 for Both.
        string[] expected = [$"Timestamp|{valueHeaders}Validation|Quality|Comment", $"2024-03-01T02:00:00|{values}Manually updated|Estimated|pump restarted"];
        var width = expected[0].Split('|').Length;

        // The same series is rendered twice: first in the default column layout, then with an
        // attachment template and DataInLine, which turns each series into rows.
        var column = Data(await RenderAsync(host, Request(ws, ReportPeriodType.Day, series), March1));
        var inLine = Data(await RenderAsync(host, Request(ws, ReportPeriodType.Day, series, new() { TemplateId = template.Id, DataInLine = true }), March1));

        // In columns, data starts at row 4 with 00:00, so the header is row 3 and the 02:00 sample
        // is row 6. In line, the fields run down from row 2, with headers in column 1 and the
        // 02:00 values in column 4.
        Assert.Equal(expected, new[] { 3, 6 }.Select(row => At(column, Enumerable.Range(0, width).Select(c => (row, c)))));
        Assert.Equal(expected, new[] { 1, 4 }.Select(c => At(inLine, Enumerable.Range(2, width).Select(row => (row, c)))));
        // Nothing follows the last field row in line, so no cell is added below the requested
        // fields.
        Assert.Null(inLine.GetRow(2 + width));
    }

    [Fact]
    public async Task KeepsAnXlsWithinItsColumnsAndHeadsAnAddedInLineSheetLikeTheFirst()
    {
        using var host = new TestHost();
        var ws = new TestWorkspace(host);
        var template = await host.Get<IReportAttachmentService>().SaveAsync("inline.xlsx", Template(), default);
        // Each series takes two columns, or two rows in line: 128 fill the 256 columns of an .xls sheet.
        var series = Enumerable.Range(0, 129).Select(_ => Series(ws.Flow, date: true)).ToArray();
        // Renders the 129 series as .xls, optionally in line with the template, and reopens the
        // bytes as an HSSF workbook.
        async Task<HSSFWorkbook> Xls(ReportCreationTemplateRequest? inLine = null) =>
            new(new MemoryStream((await RenderAsync(host, Request(ws, ReportPeriodType.Day, series, inLine), March1, ".xls")).Content));

        var columns = (await Xls()).GetSheet("Data");
        var added = (await Xls(new() { TemplateId = template.Id, DataInLine = true })).GetSheet("Data_C1");

        // Columns 254 and 255, the last two of the sheet, hold the 128th series: its name on row
        // 1, and on row 27 (data row 4 plus 23 hours) the 23:00 timestamp and the value 23.
        Assert.Equal("Flow|2024-03-01T23:00:00|23", At(columns, [(1, 254), (27, 254), (27, 255)]));
        // The added Data_C1 sheet repeats the first sheet's heading, with the report date and
        // Generation Timestamp on row 0. It then lists series in line, two rows each: Flow on rows
        // 2 and 4, with timestamps from column 2.
        Assert.Equal("2024-03-01T00:00:00|Generation Timestamp|Flow|Timestamp|2024-03-01T01:00:00|Flow", At(added, [(0, 0), (0, 1), (2, 0), (2, 1), (2, 3), (4, 0)]));
    }

    [Fact]
    public async Task LaysOutTheDefaultTemplateInColumnsAndALibraryTemplateInTheV1Layout()
    {
        using var host = new TestHost();
        var ws = new TestWorkspace(host);
        var category = await host.Get<IReportTemplateLibraryCategoryService>().SaveAsync(new() { Name = "Plants" }, default);
        var library = await host.Get<IReportTemplateLibraryService>().SaveAsync(new() { Name = "Summary", CategoryId = category.Id, FileName = "summary.xlsx", Content = Template() }, default);
        // Lower bound for the generation timestamp checked below; a second of slack on each side
        // absorbs clock resolution.
        var before = DateTime.UtcNow.AddSeconds(-1);

        var columns = Data(await RenderAsync(host, Request(ws, ReportPeriodType.Day, [Series(ws.Flow, date: true)]), March1));
        // The same series rendered from the library template with IsCompatibleV1 set, which
        // selects the v1 layout.
        var v1 = Data(await RenderAsync(host, Request(ws, ReportPeriodType.Day, [Series(ws.Flow, date: true)], library: library.Id, v1: true), March1));

        Assert.InRange(columns.GetRow(0).GetCell(2).DateCellValue!.Value, before, DateTime.UtcNow.AddSeconds(1));
        // Default layout: the generation label on row 0, the series name on row 1, its path with
        // unit on row 2, the Timestamp header on row 3 and the first hourly value, 0, on row 4.
        // The Header sheet holds name and unit.
        Assert.Equal("Generation Timestamp|Flow|Site\\Flow (m3/h)|Timestamp|0", At(columns, [(0, 1), (1, 1), (2, 1), (3, 0), (4, 1)]));
        Assert.Equal("Name|Flow|Unit|m3/h", At(columns.Workbook.GetSheet("Header"), [(2, 0), (2, 1), (7, 0), (7, 1)]));
        // The v1 layout has no separate name row: the path, joined with " > " and followed by the
        // unit, sits on row 2, and the Header sheet lists a Path.
        Assert.Equal("Generation Timestamp|Site > Flow (m3/h)|Timestamp|0", At(v1, [(1, 1), (2, 1), (3, 0), (4, 1)]));
        Assert.Equal("Path|Site > Flow", At(v1.Workbook.GetSheet("Header"), [(2, 0), (2, 1)]));
        // The library template's Summary formula holds its result over the v1 data: 276 is 0 + 1 +
        // … + 23, the 24 hourly values in B5:B28.
        Assert.Equal(276, v1.Workbook.GetSheet("Summary").GetRow(0).GetCell(0).NumericCellValue);
    }

    [Fact]
    public async Task AggregatesWithEveryMethodOverTheDaysOfTheReportTimeZone()
    {
        // Host:TimeZone makes the report's days Paris days.
        using var host = new TestHost(new Dictionary<string, string?> { ["Host:TimeZone"] = "Europe/Paris" });
        var ws = new TestWorkspace(host);
        var methods = Enum.GetValues<ReportAggregationMethodType>();
        // One daily aggregation per method, in enum order, with only the first dated; Display.None
        // shows no value column.
        var series = Series(ws.Flow, false, Display.None, [.. methods.Select((m, i) => Aggregation(m, i == 0))]);

        var data = Data(await RenderAsync(host, Request(ws, ReportPeriodType.Day, [series]), March2));

        // The Paris day of 2 March holds 23 (at 23:00 UTC the day before) and 0 to 22 but the missing 5.
        double[] expected = [271 / 23.0, 23, 0, 271, 23, 275, 253.5, 6.934203328674654, 22, 12];
        // Row 4 holds the single Paris day as its local midnight. Column 0 is the aggregation
        // date, and columns from 1 onward hold the methods.
        Assert.Equal("2024-03-02T00:00:00", Text(data, 4, 0));
        // Values are rounded to 9 places so floating sums compare. 271 is 276 (the sum of 0 to 23)
        // less the missing 5, and 23 is the sample count.
        Assert.Equal(expected.Select(v => Math.Round(v, 9)), methods.Select((_, i) => Math.Round(data.GetRow(4).GetCell(i + 1).NumericCellValue, 9)));
        // The first aggregation column uses the integer grouping format #,##0.
        Assert.Equal("#,##0", data.GetRow(4).GetCell(1).CellStyle.GetDataFormatString());
        // A single day yields a single aggregation row.
        Assert.Null(data.GetRow(5));
    }

    [Fact]
    public async Task BoundsThePeriodInTheTimeZoneAndWidensOnlyTheDataByTheMargins()
    {
        using var host = new TestHost(new Dictionary<string, string?> { ["Host:TimeZone"] = "Europe/Paris" });
        var ws = new TestWorkspace(host);
        // The Paris day of 31 March, when summer time starts, runs from 23:00 to 22:00 UTC: 23 hours.
        var at = new DateTime(2024, 3, 31, 12, 0, 0, DateTimeKind.Utc);
        // The Paris day runs from 30 March 23:00 UTC to 31 March 22:00 UTC.
        var (fromDate, toDate) = (at.AddHours(-13), at.AddHours(10));
        // Hourly samples of 1 run from 30 hours before noon to 29 hours after, wider than the
        // period and both margins.
        ws.Flow.AddSamples(Enumerable.Range(-30, 60).Select(h => new DataSample<double>(at.AddHours(h), 1)));
        var series = Series(ws.Flow, true, Display.Confident, Aggregation(ReportAggregationMethodType.Count, true));

        // One hour of previous margin and two hours of next margin.
        var result = await RenderAsync(host, Request(ws, ReportPeriodType.Day, [series], previous: TimeSpan.FromHours(1), next: TimeSpan.FromHours(2)), at);

        var data = Data(result);
        // FromDate and ToDate stay the Paris day; only DataStart and DataEnd move by the margins.
        Assert.Equal([fromDate, toDate, fromDate.AddHours(-1), toDate.AddHours(2)], new[] { result.FromDate, result.ToDate, result.DataStart, result.DataEnd });
        // The data rows cover the 23 hours plus the 1 + 2 margin hours, 26 in all.
        Assert.Equal(23 + 3, Enumerable.Range(4, 40).Count(row => Text(data, row, 0) != string.Empty));
        // The Count aggregation sees only the 23 samples inside the period, not those in the
        // margins.
        Assert.Equal(23, data.GetRow(4).GetCell(3).NumericCellValue);
    }

    [Theory]
    [InlineData(ReportPeriodType.Year, "R_2024.xlsx")]
    [InlineData(ReportPeriodType.Month, "R_2024-04.xlsx")]
    [InlineData(ReportPeriodType.Week, "R_2024-S14.xlsx")]
    [InlineData(ReportPeriodType.Day, "R_2024-04-01.xlsx")]
    [InlineData(ReportPeriodType.Hour, "R_2024-04-01T00.xlsx")]
    [InlineData(ReportPeriodType.Minute, "R_2024-04-01T00-30.xlsx")]
    public async Task NamesTheFileAfterThePeriodStartInTheTimeServiceZoneAndTheReportCulture(ReportPeriodType period, string expected)
    {
        using var host = new TestHost(new Dictionary<string, string?> { ["Host:TimeZone"] = "Europe/Paris" });
        var ws = new TestWorkspace(host);
        // A server culture with another calendar must not show through; the change ends with this async method.
        CultureInfo.CurrentCulture = new CultureInfo("th-TH");

        // 22:30 UTC on 31 March is 00:30 on 1 April in Paris summer time. Each name therefore
        // shows the start of the period holding that instant: year 2024, month 04, week 14 as S14,
        // then day, hour and minute.
        var result = await RenderAsync(host, Request(ws, period, [Series(ws.Flow, date: true)]), new DateTime(2024, 3, 31, 22, 30, 0, DateTimeKind.Utc));

        Assert.Equal(expected, result.FileName);
    }

    [Fact]
    public async Task LogsEachRunWithItsStatus()
    {
        using var host = new TestHost();
        var ws = new TestWorkspace(host);
        var execution = host.Get<IReportExecutionService>();
        var id = await SaveAsync(host, Request(ws, ReportPeriodType.Day, [Series(ws.Flow, date: true), Series(ws.Power)]));
        var perSecond = await SaveAsync(host, Request(ws, ReportPeriodType.Second, [Series(ws.Flow, date: true)]));
        var logs = host.Get<IReportLogService>();

        // The csv render succeeds; each of the next three attempts fails in a different way and is
        // logged.
        var result = await execution.RenderAsync(Workspace, id, ".csv", March2, null!);
        // An unknown extension is refused with ArgumentException.
        await Assert.ThrowsAsync<ArgumentException>(() => execution.RenderAsync(Workspace, id, ".txt", March2, null!));
        // A token that is already canceled makes RenderLatestAsync throw before it produces
        // content.
        await Assert.ThrowsAnyAsync<OperationCanceledException>(() => execution.RenderLatestAsync(Workspace, id, ".xlsx", null!, new CancellationToken(true)));
        // A per-second report can be saved but not rendered.
        await Assert.ThrowsAsync<NotSupportedException>(() => execution.RenderAsync(Workspace, perSecond, ".xlsx", March2, null!));

        // The first report's logs in start order: only the success records bytes and rows, while
        // the failed and canceled runs record 0 for both. The per-second failure is logged under
        // its own id.
        Assert.Equal(
            [$"Succeeded .csv {result.Content.Length} 48", "Failed .txt 0 0", "Canceled .xlsx 0 0"],
            (await logs.GetLogsAsync(id, default)).OrderBy(l => l.TimeStart).Select(l => $"{l.Status} {l.Format} {l.ByteCount} {l.RowCount}"));
        Assert.Equal(ReportRenderingStatus.Failed, Assert.Single(await logs.GetLogsAsync(perSecond, default)).Status);
    }

    [Fact]
    public async Task AddsThePreviousAndNextSamplesAndLetsAHostFilterChangeTheQueries()
    {
        // NightFilter is registered the way a host registers an IReportDataFilterProvider.
        using var host = new TestHost(configure: services => services.AddSingleton<IReportDataFilterProvider, NightFilter>());
        var ws = new TestWorkspace(host);
        var id = await SaveAsync(host, Request(ws, ReportPeriodType.Day,
            [new() { DataSource = Source(ws.Flow), IncludeDate = true, DisplayValueType = Display.Confident, IncludePreviousData = true, IncludeNextData = true, Aggregations = [] }]));

        // null asks for no filter, and "night" picks NightFilter by its Id.
        var all = await RowsAsync(null!);
        var filtered = await RowsAsync("night");

        // The 24 hourly rows of the day plus the previous and the next sample.
        Assert.Equal(26, all.Count);
        Assert.Equal(["2024-03-01T23:00:00|23", "2024-03-02T00:00:00|0", "2024-03-02T23:00:00|23", "2024-03-03T00:00:00|0"], all.Take(2).Concat(all.TakeLast(2)));
        // With the filter, the main query keeps 00:00 to 02:00. The previous sample comes from six
        // hours before the period start (18:00), and the next from six hours after its end (06:00
        // on 3 March).
        Assert.Equal(["2024-03-01T18:00:00|18", "2024-03-02T00:00:00|0", "2024-03-02T01:00:00|1", "2024-03-02T02:00:00|2", "2024-03-03T06:00:00|6"], filtered);

        async Task<List<string>> RowsAsync(string filter)
        {
            var data = Data(await host.Get<IReportExecutionService>().RenderAsync(Workspace, id, ".xlsx", March2, filter));
            // Data rows start at row 4; Range(4, LastRowNum - 3) reads rows 4 through LastRowNum
            // inclusive.
            return Enumerable.Range(4, data.LastRowNum - 3).Select(row => At(data, [(row, 0), (row, 1)])).ToList();
        }
    }

    /// <summary>A host's filter: the samples of the first two hours, with the previous and next samples six hours away.</summary>
    private sealed class NightFilter : ITimeSeriesReportDataFilter, IReportDataFilterProvider
    {
        public string Id => "night";

        public IEnumerable<IReportDataFilter> GetFilters(ReportDataFilterQuery query) => [this];

        /// <summary>
        /// Moves the previous-sample lookup to six hours before the period start.
        /// </summary>
        public InstantTimeSeriesQuery UpdatePreviousDataQuery(UpdatePreviousDataQueryContext context) => new(context.ContentQuery.FromDate.AddHours(-6));

        /// <summary>
        /// Narrows the main query to the two hours from its start.
        /// </summary>
        public IntervalTimeSeriesQuery UpdateMainDataQuery(UpdateMainDataQueryContext context) => new(context.Query.From, context.Query.From.AddHours(2));

        /// <summary>
        /// Looks up the next sample from six hours after the period end.
        /// </summary>
        public InstantTimeSeriesQuery UpdateNextDataQuery(UpdateGetNextDataQueryContext context) => new(context.ContentQuery.ToDate.AddHours(6)) { AfterTime = true };
    }

    private const string Workspace = DefaultHierarchyDefinitions.WorkspaceHierarchy;

    private static DefaultReportDataSource Source(ScalarTimeSeries series) => new() { Id = series.Id.ToString() };

    private static ReportTimeSeriesCreationRequest Series(ScalarTimeSeries series, bool date = false, Display display = Display.Confident, params ReportTimeSeriesAggregationCreationRequest[] aggregations) =>
        new() { DataSource = Source(series), DisplayValueType = display, IncludeDate = date, Aggregations = aggregations };

    private static ReportTimeSeriesAggregationCreationRequest Aggregation(ReportAggregationMethodType method, bool date) =>
        new() { AggregationMethod = method, AggregationPeriod = new() { PeriodType = ReportPeriodType.Day }, IncludeDate = date };

    /// <summary>
    /// Builds a report named R under the workspace's site, in en-US. A null template is passed
    /// through as is by the null-forgiving operator.
    /// </summary>
    private static ReportCreationRequest Request(TestWorkspace ws, ReportPeriodType period, ReportTimeSeriesCreationRequest[] series, ReportCreationTemplateRequest? template = null,
        Guid? library = null, bool v1 = false, TimeSpan? previous = null, TimeSpan? next = null) => new()
    {
        Name = "R", ParentId = ws.Site.Id, Period = new() { PeriodType = period }, LanguageCode = "en-US", Template = template!, LibraryTemplateId = library,
        IsCompatibleV1 = v1, PreviousPeriod = previous, NextPeriod = next, TimeSeriesCollection = new() { TimeSeries = series },
    };

    private static async Task<Guid> SaveAsync(TestHost host, ReportCreationRequest request) => (await host.Get<IReportService>().SaveAsync(request, "user-1")).Id;

    /// <summary>
    /// Saves the request to get an id, then renders it for the given date with no data filter.
    /// </summary>
    private static async Task<ReportGenerationResult> RenderAsync(TestHost host, ReportCreationRequest request, DateTime date, string extension = ".xlsx") =>
        await host.Get<IReportExecutionService>().RenderAsync(Workspace, await SaveAsync(host, request), extension, date, null!);

    /// <summary>
    /// Opens the rendered bytes as xlsx, so it fits only .xlsx results.
    /// </summary>
    private static ISheet Data(ReportGenerationResult result) => new XSSFWorkbook(new MemoryStream(result.Content)).GetSheet("Data");

    /// <summary>A template whose Summary sheet sums the first value column of the 1 March data rows.</summary>
    private static string Template()
    {
        var workbook = new XSSFWorkbook();
        // B5:B28 are rows 4 to 27 counted from zero: the 24 hourly rows of the first value column.
        workbook.CreateSheet("Summary").CreateRow(0).CreateCell(0).SetCellFormula("SUM(Data!B5:B28)");
        workbook.CreateSheet("Data");
        using var stream = new MemoryStream();
        workbook.Write(stream, true);
        // Attachments and library templates take their content as base64.
        return Convert.ToBase64String(stream.ToArray());
    }

    private static string At(ISheet sheet, IEnumerable<(int Row, int Column)> places) => string.Join("|", places.Select(p => Text(sheet, p.Row, p.Column)));

    /// <summary>
    /// Reads one cell as text: dates as sortable ISO strings, other numbers in invariant culture,
    /// anything else as its string value, and an absent row or cell as empty.
    /// </summary>
    private static string Text(ISheet sheet, int row, int column) => sheet.GetRow(row)?.GetCell(column) switch
    {
        { CellType: CellType.Numeric } cell when DateUtil.IsCellDateFormatted(cell) => cell.DateCellValue!.Value.ToString("s"),
        { CellType: CellType.Numeric } cell => cell.NumericCellValue.ToString(CultureInfo.InvariantCulture),
        { } cell => cell.StringCellValue,
        null => string.Empty,
    };

    /// <summary>The shown text of a file, a line per row and its cells apart, read with the reader of its format.</summary>
    private static string ReadText(byte[] content, string extension)
    {
        IEnumerable<IEnumerable<string>> rows;
        if (extension == ".csv")
        {
            // CSV lines are split on CRLF, and each line is kept whole as one cell, delimiters
            // included.
            rows = Encoding.UTF8.GetString(content).Split("\r\n").Select(line => new[] { line });
        }
        else if (extension == ".pdf")
        {
            using var pdf = PdfDocument.Open(content);
            // Words sharing a bounding-box bottom form one line. ToList reads every page before
            // the document is disposed.
            rows = pdf.GetPages().SelectMany(p => p.GetWords().GroupBy(w => w.BoundingBox.Bottom).Select(line => new[] { string.Join(" ", line.Select(w => w.Text)) })).ToList();
        }
        else if (extension == ".ods")
        {
            using var zip = new ZipArchive(new MemoryStream(content));
            XNamespace table = "urn:oasis:names:tc:opendocument:xmlns:table:1.0";
            // ODS rows are the table-row elements of content.xml, with each child's text as a
            // cell. ToList reads them before the archive is closed.
            rows = XDocument.Load(zip.GetEntry("content.xml")!.Open()).Descendants(table + "table-row").Select(r => r.Elements().Select(c => c.Value)).ToList();
        }
        else
        {
            IWorkbook workbook = extension == ".xls" ? new HSSFWorkbook(new MemoryStream(content)) : new XSSFWorkbook(new MemoryStream(content));
            // Checks that only .xlsm output is a macro-enabled workbook; for .xls the cast gives
            // null, which counts as false.
            Assert.Equal(extension == ".xlsm", (workbook as XSSFWorkbook)?.WorkbookType == XSSFWorkbookType.XLSM);
            var formatter = new DataFormatter(CultureInfo.GetCultureInfo("en-US"));
            var sheet = workbook.GetSheet("Data");
            // Each cell is formatted as en-US shows it, and an absent row gives no cells.
            rows = Enumerable.Range(0, sheet.LastRowNum + 1).Select(r => sheet.GetRow(r)?.Cells.Select(formatter.FormatCellValue) ?? []).ToList();
        }

        return string.Join("\n", rows.Select(cells => string.Join("|", cells)));
    }
}
