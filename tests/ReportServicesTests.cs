/*
 * Exercises the report services through a TestHost whose clock is fixed at Now and whose data
 * filters come from HostFilterProvider. xUnit builds a new instance for each test, so every test
 * gets a fresh host and TestWorkspace, and Dispose releases the host. Tests save reports with
 * Request and Series, then read them back, list them and walk their history. Others check
 * templates, attachments, library entries, data sources, and how bad requests are refused or
 * repaired. HierarchyStore and InMemoryReportingStore are fetched from the host to add nodes or
 * alter stored reports directly.
 */
using System.Globalization;
using Lordetro.Em2s.Application.Reporting.Storage;
using Lordetro.Em2s.Application.Web.API.Abstractions.Hierarchy;
using Microsoft.Extensions.DependencyInjection;
using RallavikSystems.Em2s.Hierarchies;
using RallavikSystems.Em2s.TimeSeries;
using Display = Lordetro.Em2s.Application.Reporting.User.ReportTimeSeriesDisplayValueType;
using Expand = Lordetro.Em2s.Application.Reporting.User.ReportQueryExpandType;

namespace Lordetro.Em2s.Application.Reporting.Tests;

public sealed class ReportServicesTests : IDisposable
{
    private const string Workspace = "Workspace";
    private static readonly CancellationToken None = CancellationToken.None;
    /// <summary>
    /// Matches the Host:Now value set in the constructor, so created dates and history bounds can
    /// be compared with it.
    /// </summary>
    private static readonly DateTime Now = new(2024, 3, 4, 0, 0, 0, DateTimeKind.Utc);
    private readonly TestHost host;
    private readonly TestWorkspace ws;
    private readonly IReportService service;

    /// <summary>Now is 2024-03-04 UTC; the filter provider is registered as a host would.</summary>
    public ReportServicesTests()
    {
        this.host = new(new Dictionary<string, string?> { ["Host:Now"] = "2024-03-04T00:00:00Z" },
            services => services.AddSingleton<IReportDataFilterProvider, HostFilterProvider>());
        this.ws = new TestWorkspace(this.host);
        this.service = this.host.Get<IReportService>();
    }

    public void Dispose() => this.host.Dispose();

    /// <summary>Cells used: the date, one a value shown, quality, comment, each aggregation and its date.</summary>
    private static ReportTimeSeriesCreationRequest Series(Guid? id, bool date = false, Display type = Display.Original, bool aggregationDate = false, bool extras = false) => new()
    {
        DataSource = id is null ? null! : new DefaultReportDataSource { Id = id.Value.ToString() },
        IncludeDate = date,
        DisplayValueType = type,
        IncludeDataQuality = extras,
        IncludeDataComment = extras,
        Aggregations = aggregationDate ? [new() { IncludeDate = true, AggregationPeriod = new() { PeriodType = ReportPeriodType.Day } }] : []
    };

    /// <summary>
    /// Builds a report request in which a null period or template becomes a null property, so
    /// validation tests can send incomplete requests. The report type defaults to lowercase
    /// "standard".
    /// </summary>
    private ReportCreationRequest Request(ReportTimeSeriesCreationRequest[] series, string name = "Daily", ReportPeriodType? period = ReportPeriodType.Day,
        string culture = "en-US", string type = "standard", Guid? template = null, Guid? library = null, Guid? parentId = null) => new()
    {
        Name = name,
        ParentId = parentId ?? this.ws.Site.Id,
        Period = period is { } p ? new ReportPeriod { PeriodType = p } : null!,
        LanguageCode = culture,
        ReportTypeId = type,
        Template = template is { } t ? new() { TemplateId = t } : null!,
        LibraryTemplateId = library,
        TimeSeriesCollection = new() { TimeSeries = series }
    };

    /// <summary>Flow with its date (2 cells), a separator, Power in both values (2 cells).</summary>
    private ReportCreationRequest Valid() => Request([Series(ws.Flow.Id, date: true), Series(null), Series(ws.Power.Id, type: Display.Both)]);

    [Fact]
    public async Task ReportIsSavedReadWithHierarchyMetadataUpdatedClonedAndDeleted()
    {
        var id = (await service.SaveAsync(Valid(), "ann")).Id;
        var report = await service.GetAsync(Workspace, id, Expand.All);
        // The type id given as "standard" comes back as "Standard". A new report starts at version
        // 1, with Now as its created date.
        Assert.Equal(("Standard", 1, "ann", Now), (report.ReportType?.Id, report.VersionNumber, report.CreatedBy, report.CreatedDate));
        var series = report.TimeSeriesCollection!.TimeSeries!.ToList();
        // The separator has no name, so the join shows an empty middle entry.
        Assert.Equal("Flow,,Power", string.Join(",", series.Select(s => s.Name)));
        Assert.Equal(("Power", "Site\\Power", "W"), (series[2].Name, series[2].TimeSeriesPath, series[2].UnitSymbol));
        var power = series[2].DataSource;
        // Power is stored in kilowatts and reported in watts; both tuples are compared through
        // ToString.
        Assert.Equal((ws.Power.Quantity!.Id, ws.Kilowatt.Id, ws.Watt.Id).ToString(), (power.QuantityId, power.StorageUnitId, power.ReportUnitId).ToString());

        // The update replaces the name and series and is made by another user.
        await service.UpdateAsync(id, Request([Series(ws.Flow.Id, date: true)], "Flow"), "bob");
        report = await service.GetAsync(Workspace, id, Expand.Minimal);
        // The update raises the version to 2, keeps the creator and records the modifier.
        Assert.Equal(("Flow", 2, "ann", "bob"), (report.Name, report.VersionNumber, report.CreatedBy, report.LastModifiedBy));
        // A clone takes a "Copy of " prefix, its own creator and version 1, and carries the
        // updated report's single series.
        var clone = await service.GetAsync(Workspace, (await service.CloneAsync(id, "cid")).Id, Expand.All);
        Assert.Equal(("Copy of Flow", "cid", 1, 1), (clone.Name, clone.CreatedBy, clone.VersionNumber, clone.TimeSeriesCollection!.TimeSeries!.Count));

        await service.DeleteAsync(id);
        await Assert.ThrowsAsync<ReportNotFoundException>(() => service.GetAsync(Workspace, id, Expand.Minimal));
        // An unknown workspace is a hierarchy error rather than a missing report.
        await Assert.ThrowsAsync<HierarchyNotFoundException>(() => service.GetAsync("Elsewhere", clone.Id, Expand.All));
        // Saving under an unknown parent succeeds; reading the report fails because its node is
        // not in the hierarchy.
        var orphan = await service.SaveAsync(Request([Series(ws.Flow.Id, date: true)], parentId: Guid.NewGuid()), "ann");
        await Assert.ThrowsAsync<HierarchyNotFoundException>(() => service.GetAsync(Workspace, orphan.Id, Expand.All));
    }

    [Fact]
    public async Task ReportsAreListedOverTheSubtreeAndTheirHistoryWalksBackPeriods()
    {
        // A child node under the site holds a third report, which only recursive listing reaches.
        var child = host.Get<HierarchyStore>().AddNode(Workspace, new EntityHierarchyNode(new TestSite { Name = "Child" }), ws.Site.Id);
        var daily = (await service.SaveAsync(Valid(), "ann")).Id;
        // The first series with a data source, after a separator, may show no value and date its aggregation only.
        await service.SaveAsync(Request([Series(null), Series(ws.Flow.Id, type: Display.None, aggregationDate: true)], "Monthly", ReportPeriodType.Month), "ann");
        await service.SaveAsync(Request([Series(ws.Flow.Id, date: true)], "Child monthly", ReportPeriodType.Month, parentId: child.Id), "ann");

        async Task<string> List(ReportQueryRecursionOption option, int skip, int take, ReportQueryFilter filter)
        {
            var chunk = await service.ListReport(Workspace, ws.Site.Id, skip, take, option, Expand.Minimal, filter);
            return chunk.TotalReportsCount + ":" + string.Join(",", chunk.Reports.Select(r => r.Name));
        }

        // ParentFirst lists only the site's own two reports.
        Assert.Equal("2:Daily,Monthly", await List(ReportQueryRecursionOption.ParentFirst, 0, 10, new()));
        // All counts the child's report too. Names come sorted, so skipping one drops "Child
        // monthly" and leaves two.
        Assert.Equal("3:Daily,Monthly", await List(ReportQueryRecursionOption.All, 1, 2, new()));
        // The name filter "MONTH" and the period filter "month" match regardless of case, keeping
        // both monthly reports.
        Assert.Equal("2:Child monthly,Monthly", await List(ReportQueryRecursionOption.All, 0, 10, new() { ReportName = "MONTH", ReportPeriodTypes = ["month"] }));

        // History runs from 1 March 12:00 to 3 March 12:00 and lists, newest first, each day whose
        // period meets that range, including 1 March, which starts before it.
        var history = await service.GetReportHistoryEntriesByDateDescAsync(daily, Now.AddDays(-3).AddHours(12), Now.AddHours(-12), 0, 10, None);
        Assert.Equal(["Daily_2024-03-03", "Daily_2024-03-02", "Daily_2024-03-01"], history.Select(h => h.Title));
        // With no start, skip 1 and take 1 give the second-newest day.
        history = await service.GetReportHistoryEntriesByDateDescAsync(daily, null, Now.AddHours(-12), 1, 1, None);
        Assert.Equal("Daily_2024-03-02", Assert.Single(history).Title);

        var template = await host.Get<IReportAttachmentService>().SaveAsync("Layout.xlsx", Convert.ToBase64String([1, 2, 3]), None);
        // The report service's template download returns the attachment's bytes unchanged.
        Assert.Equal([1, 2, 3], (await service.DownloadTemplateFileAsync(template.Id, None)).Content);
    }

    [Fact]
    public void ReportTypesListTheStandardType()
    {
        var types = host.Get<IReportTypeService>();

        // Exactly one report type is listed.
        Assert.Equal(new ReportTypeResultModel("Standard", "Standard report"), Assert.Single(types.GetReportTypes()).ToModel());
        // Exists ignores case, and it knows no other type.
        Assert.Equal((true, false), (types.Exists("STANDARD"), types.Exists("Dynamic")));
    }

    private sealed record HostFilter(string Id) : IReportDataFilter;

    private sealed class HostFilterProvider : IReportDataFilterProvider
    {
        /// <summary>
        /// Gives two filters per report, the second built from the report's name, which shows that
        /// the query carries the report.
        /// </summary>
        public IEnumerable<IReportDataFilter> GetFilters(ReportDataFilterQuery query) => [new HostFilter("day"), new HostFilter("night of " + query.Report.Name)];
    }

    [Fact]
    public async Task DataFiltersComeFromTheHostsProviders()
    {
        var id = (await service.SaveAsync(Valid(), "ann")).Id;
        var filters = host.Get<IReportDataFilterService>();

        // Filters arrive in the provider's order.
        Assert.Equal(["day", "night of Daily"], (await filters.GetReportDataFilters(Workspace, id, None)).Select(f => f.Id));
        Assert.Equal("night of Daily", (await filters.GetReportDataFilter(Workspace, id, "night of Daily", None)).Id);
        // An id that no provider returns gives null rather than an exception.
        Assert.Null(await filters.GetReportDataFilter(Workspace, id, "week", None));
    }

    [Fact]
    public async Task AttachmentsAndTemplatesAreSavedFoundDeletedAndPurged()
    {
        var attachments = host.Get<IReportAttachmentService>();
        var templates = host.Get<IReportTemplateService>();

        var id = (await attachments.SaveAsync("Layout.xlsx", Convert.ToBase64String([1, 2, 3]), None)).Id;
        // Content must be valid base64.
        await Assert.ThrowsAsync<FormatException>(() => attachments.SaveAsync("Broken.xlsx", "not base64!", None));
        Assert.Equal(1, await templates.EnsureTemplateRepository(None));
        var attachment = await attachments.GetAsync(id, None);
        // The byte count is that of the decoded content, and .xlsx maps to Excel.
        Assert.Equal((3, ReportTemplateFormat.Excel), (attachment.ByteCount, attachment.FileFormat));
        Assert.Equal([1, 2, 3], (await attachments.DownloadFileAsync(id, None)).Content);

        Assert.Equal(id, (await templates.FindTemplateAsync(id.ToString(), None)).TemplateId);
        // Templates are found by their id as text or by file name regardless of case.
        Assert.Equal(id, (await templates.FindTemplateAsync("layout.XLSX", None)).TemplateId);
        Assert.Equal([1, 2, 3], (await templates.FindTemplateFileAsync("Layout.xlsx", None)).Content);
        // default.xlsx is a built-in template with an empty id; its file opens with a first sheet
        // named Data.
        Assert.Equal(Guid.Empty, (await templates.FindTemplateAsync("default.xlsx", None)).TemplateId);
        var defaultFile = await templates.FindTemplateFileAsync("default.xlsx", None);
        Assert.Equal("Data", new NPOI.XSSF.UserModel.XSSFWorkbook(new MemoryStream(defaultFile.Content)).GetSheetName(0));
        Assert.Null(await templates.FindTemplateAsync("Unknown.xlsx", None));
        Assert.Null(await templates.FindTemplateFileAsync("Unknown.xlsx", None));
        // Deleting by name through the template service returns false both for the built-in
        // template and for the saved attachment.
        Assert.Equal((false, false), (await templates.DeleteAsync("default.xlsx", None), await templates.DeleteAsync("Layout.xlsx", None)));

        var other = (await attachments.SaveAsync("Other.ods", Convert.ToBase64String([4]), None)).Id;
        // Deleting by id text returns true.
        Assert.True(await templates.DeleteAsync(other.ToString(), None));
        await attachments.DeleteAsync(id, None);
        await Assert.ThrowsAsync<ReportTemplateAttachmentNotFoundException>(() => attachments.GetAsync(id, None));
        // A purge date given in local time is refused.
        await Assert.ThrowsAsync<ArgumentException>(() => attachments.PurgeAsync(DateTime.SpecifyKind(Now.AddDays(1), DateTimeKind.Local), None));
        // Purging at Now removes nothing; a day later two attachments are purged.
        Assert.Equal((0, 2), (await attachments.PurgeAsync(Now, None), await attachments.PurgeAsync(Now.AddDays(1), None)));
    }

    [Fact]
    public async Task LibraryTemplatesAndCategoriesAreSavedListedAndDeleted()
    {
        var categories = host.Get<IReportTemplateLibraryCategoryService>();
        var library = host.Get<IReportTemplateLibraryService>();
        var categoryId = (await categories.SaveAsync(new() { Name = "Sites" }, None)).Id;
        Assert.Equal(categoryId, (await categories.GetAsync(categoryId, None)).ToModel().Id);
        Assert.Equal("Sites", Assert.Single(await categories.GetAllAsync(None)).Name);

        // One entry is uploaded with its own content and DataInLine set; the other is copied from
        // a saved .xlsm attachment.
        var uploaded = (await library.SaveAsync(new() { Name = "B", CategoryId = categoryId, FileName = "B.xlsx", Content = "CQ==", DataInLine = true }, None)).Id;
        var attachment = await host.Get<IReportAttachmentService>().SaveAsync("A.xlsm", "Bwg=", None);
        var copied = (await library.SaveFromTemplateAsync(attachment.Id, new() { Name = "A", CategoryId = categoryId }, None)).Id;
        var entry = await library.GetAsync(uploaded, None);
        Assert.Equal(("B", "Sites", "B.xlsx", true), (entry.Name, entry.Category.Name, entry.Template.FileName, entry.Template.DataInLine));
        // Entries are listed by name, A before B, even though B was saved first.
        Assert.Equal(["A", "B"], (await library.GetAllAsync(None)).Select(l => l.Name));
        var file = await library.GetFileAsync(copied, None);
        // The copy keeps the attachment's file name, its macro-enabled format and its content.
        Assert.Equal(("A.xlsm", ReportTemplateFormat.ExcelMacroEnabled, "Bwg="), (file.FileName, file.FileFormat, Convert.ToBase64String(file.Content)));

        // A category that still has entries cannot be deleted; once both entries are gone, it can.
        await Assert.ThrowsAsync<ReportTemplateCategoryStillUsedException>(() => categories.DeleteAsync(categoryId, None));
        await library.DeleteAsync(uploaded, None);
        await library.DeleteAsync(copied, None);
        await categories.DeleteAsync(categoryId, None);
        // Nothing remains in either list.
        Assert.Equal(0, (await library.GetAllAsync(None)).Count + (await categories.GetAllAsync(None)).Count);
    }

    [Fact]
    public void DefaultDataSourceIsGivenForScalarSeriesNodesOnly()
    {
        var hierarchy = host.Get<IHierarchyService>();
        var provider = host.Get<IDefaultReportingSourceProvider>();

        // A scalar time series node yields a DefaultReportDataSource carrying its id and its
        // storage and report units, linked to the hierarchy.
        var source = Assert.IsType<DefaultReportDataSource>(provider.GetDataSource(hierarchy.GetNode(hierarchy.GetDefinition(Workspace)!, ws.Power.Id)!.Node));
        Assert.Equal((ws.Power.Id, ws.Kilowatt.Id, ws.Watt.Id, true).ToString(), (source.Id, source.StorageUnitId, source.ReportUnitId, source.IsLinkedToHierarchy).ToString());
        // A site node is not a series, so no source is given.
        Assert.Null(provider.GetDataSource(ws.Site));
    }

    [Theory]
    [InlineData("no period", typeof(ArgumentNullException))]
    [InlineData("unknown culture", typeof(CultureNotFoundException))]
    [InlineData("unknown type", typeof(ReportTypeNotFoundException))]
    [InlineData("template and library template", typeof(ArgumentException))]
    [InlineData("no series", typeof(ArgumentException))]
    [InlineData("first series after a separator without date", typeof(ArgumentException))]
    [InlineData("first series showing a value, dated in its aggregation only", typeof(ArgumentException))]
    [InlineData("data source without id", typeof(InvalidOperationException))]
    public async Task InvalidRequestsAreRefusedOnSaveAndUpdate(string rule, Type exception)
    {
        // A valid report is saved first so UpdateAsync has a target.
        var id = (await service.SaveAsync(Valid(), "ann")).Id;
        ReportTimeSeriesCreationRequest[] flow = [Series(ws.Flow.Id, date: true)];
        // Each rule maps to one request that breaks it; the default arm covers the data source
        // with an empty id.
        var request = rule switch
        {
            "no period" => Request(flow, period: null),
            "unknown culture" => Request(flow, culture: "zz-ZZ"),
            "unknown type" => Request(flow, type: "Dynamic"),
            "template and library template" => Request(flow, template: Guid.NewGuid(), library: Guid.NewGuid()),
            "no series" => Request([]),
            "first series after a separator without date" => Request([Series(null), Series(ws.Flow.Id), Series(ws.Power.Id, date: true)]),
            "first series showing a value, dated in its aggregation only" => Request([Series(ws.Flow.Id, aggregationDate: true)]),
            _ => Request([.. flow, new() { DataSource = new DefaultReportDataSource { Id = "" }, Aggregations = [] }])
        };

        Assert.IsType(exception, await Record.ExceptionAsync(() => service.SaveAsync(request, "bob")));
        Assert.IsType(exception, await Record.ExceptionAsync(() => service.UpdateAsync(id, request, "bob")));
        // After the refused saves and updates, only the valid report exists, and it is still at
        // version 1.
        var chunk = await service.ListReport(Workspace, ws.Site.Id, 0, 10, ReportQueryRecursionOption.All, Expand.Minimal, new());
        Assert.Equal((1, 1), (chunk.TotalReportsCount, chunk.Reports.Single().VersionNumber));
    }

    [Theory]
    [InlineData("series outside the report's node")]
    [InlineData("data source id lost in storage")]
    public async Task BrokenSeriesBecomeAsManySeparatorsAsTheCellsTheyUsed(string broken)
    {
        var hierarchy = host.Get<HierarchyStore>();
        var elsewhere = hierarchy.AddNode(Workspace, new EntityHierarchyNode(new TestSite { Name = "Other" }));
        // Outside is a series under another site, so it lies beyond the report's node.
        var outside = hierarchy.AddNode(Workspace, new EntityHierarchyNode(new ScalarTimeSeries { Name = "Outside" }), elsewhere.Id);
        // 6 cells: both values, quality, comment, an aggregation and its date.
        var brokenSeries = Series(outside.Id, type: Display.Both, aggregationDate: true, extras: true);
        // The series are Flow, the broken one, a separator and Power.
        var id = (await service.SaveAsync(Request([Series(ws.Flow.Id, date: true), brokenSeries, Series(null), Series(ws.Power.Id)]), "ann")).Id;
        if (broken == "data source id lost in storage")
        {
            // Blanks the stored data source id directly in the store, bypassing validation.
            host.Get<InMemoryReportingStore>().Reports[id].Request.TimeSeriesCollection.TimeSeries.ElementAt(1).DataSource.Id = "";
        }

        var series = (await service.GetAsync(Workspace, id, Expand.All)).TimeSeriesCollection!.TimeSeries!.ToList();
        // Positions run 0 to 8: Flow, six separators for the broken series' six cells, the
        // original separator, then Power.
        Assert.Equal(Enumerable.Range(0, 9), series.Select(t => t.Position));
        Assert.Equal([false, true, true, true, true, true, true, true, false], series.Select(t => t.IsSeparator()));
        Assert.Equal(["Flow", "Power"], series.Where(t => !t.IsSeparator()).Select(t => t.Name!));
        // Re-parenting to the same site still reports removed variables, because the stored report
        // held a broken series.
        Assert.True((await service.GetByChangingParentAsync(Workspace, ws.Site.Id, id)).VariablesHaveBeenRemoved);

        // Moving a valid report to the other site drops Flow and Power: Flow's 2 cells, the
        // separator and Power's 2 cells make 5 separators.
        var moved = await service.GetByChangingParentAsync(Workspace, elsewhere.Id, (await service.SaveAsync(Valid(), "ann")).Id);
        Assert.Equal((true, elsewhere.Id, 5), (moved.VariablesHaveBeenRemoved, moved.Report.ParentId, moved.Report.TimeSeriesCollection!.TimeSeries!.Count(t => t.IsSeparator())));
        // Staying under the site keeps every series, so nothing is removed.
        Assert.False((await service.GetByChangingParentAsync(Workspace, ws.Site.Id, (await service.SaveAsync(Valid(), "ann")).Id)).VariablesHaveBeenRemoved);
    }
}
