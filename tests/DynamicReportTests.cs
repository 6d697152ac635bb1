/*
 * Runs the dynamic report module end to end on an in-process TestHost. It covers a stored template
 * rendered to Word and PDF, the threshold and merge helpers of the query data source, the entity
 * types reports may target, and how entities are found below a hierarchy node. Each test builds
 * its own host through NewHost, which fixes the clock and lists the allowed entity types, and a
 * TestWorkspace that supplies a site with Flow and Power series. Templates are built as bare Word
 * packages by Docx, and generated Word files are read back paragraph by paragraph by ReadDocx, so
 * assertions compare plain text lines.
 */
using System.Globalization;
using System.IO.Compression;
using System.Xml.Linq;
using Lordetro.Em2s.Application.BuildingBlocks.Entities;
using Lordetro.Em2s.Application.Hierarchy;
using Lordetro.Em2s.Application.Reporting.Dynamic;
using Lordetro.Em2s.Application.Web.API.Hierarchy;
using Microsoft.Extensions.DependencyInjection;
using RallavikSystems.Em2s.Hierarchies;
using RallavikSystems.Em2s.TimeSeries;
using UglyToad.PdfPig;

namespace Lordetro.Em2s.Application.Reporting.Tests;

/// <summary>A kind of site no entity is made of.</summary>
public abstract class TestArea : TestSite
{
}

/// <summary>A plant: a site of a derived type.</summary>
public sealed class TestPlant : TestArea
{
}

public class DynamicReportTests
{
    /// <summary>
    /// The WordprocessingML namespace, used both to write the template's paragraphs in Docx and to
    /// read the generated document's paragraphs in ReadDocx.
    /// </summary>
    private static readonly XNamespace W = "http://schemas.openxmlformats.org/wordprocessingml/2006/main";

    [Fact]
    public async Task GeneratesTheTemplateAsDocxAndPdf()
    {
        // The time zone setting makes displayed times differ from the UTC sample times, so the
        // expected lines prove the conversion; only TestSite is allowed as an entity type.
        using var host = NewHost(new() { ["Host:TimeZone"] = "Europe/Zurich" }, typeof(TestSite));
        var workspace = new TestWorkspace(host);
        // A single forecast sample, one hour after Start with value 42, which the template reads
        // back as the first forecast sample.
        workspace.Flow.AddForecastSamples(new DataSample<double>(TestWorkspace.Start.AddHours(1), 42));
        using var scope = host.Provider.CreateScope();
        var reports = scope.ServiceProvider.GetRequiredService<IDynamicReportService>();
        // Five paragraphs: the entity's name and the period start, a loop writing one paragraph
        // per Flow sample, and one paragraph listing the site's scalar series children followed by
        // the first forecast value.
        var stored = await reports.UpsertAsync(new DynamicReport
        {
            Name = "Daily",
            HierarchyNodeId = workspace.Site.Id,
            EntityType = typeof(TestSite).FullName!,
            Template = Docx(
                "<<[entity.Name]>> from <<[context.StartTime]>>",
                "<<foreach [s in query.GetDataSamples(\"Flow\")]>>",
                "<<[s.Time]>> = <<[s.Value]>>",
                "<</foreach>>",
                "<<foreach [c in query.GetChildren(\"ScalarTimeSeries\")]>><<[c.Name]>>, <</foreach>>forecast <<[query.GetForecastDataSamples(\"Flow\")[0].Value]>>"),
        });
        // Listing by hierarchy node must return exactly the upserted report, and the report is
        // reloaded by id so generation works from the stored copy.
        Assert.Equal(stored.Id, Assert.Single(await reports.GetAllAsync(new DynamicReportQuery { HierarchyNode = workspace.Site })).Id);
        var report = await reports.GetAsync(stored.Id);
        // Parent and entity are both the site node, so the entity is looked up at the parent
        // itself.
        var entity = await scope.ServiceProvider.GetRequiredService<IDynamicReportEntityProvider>().GetAsync(new()
        {
            ParentHierarchyNodeId = workspace.Site.Id, EntityHierarchyNodeId = workspace.Site.Id, EntityType = report.EntityType,
        });
        var generation = scope.ServiceProvider.GetRequiredService<IDynamicReportGenerationService>();
        var docxQuery = new DynamicReportGenerationQuery
        {
            Report = report,
            EntityNode = entity,
            Period = new() { StartTime = TestWorkspace.Start, EndTime = TestWorkspace.Start.AddHours(3), ApplicationTime = TestWorkspace.Start },
            Format = DynamicReportFormat.Docx,
        };
        // Same report, entity and period as the Word query; only the format differs, so both
        // outputs must carry the same text.
        var pdfQuery = new DynamicReportGenerationQuery { Report = report, EntityNode = entity, Period = docxQuery.Period, Format = DynamicReportFormat.Pdf };

        // Zurich is UTC+1 in March: the period 00:00-03:00 UTC reads 01:00-04:00, Flow's value being the hour (UTC).
        string Local(int hour) => new DateTime(2024, 3, 1, hour, 0, 0).ToString(CultureInfo.CurrentUICulture);
        // A three-hour period yields four samples, so the sample at the end hour is included as
        // well as the one at the start; the paragraphs holding only the foreach tags leave
        // nothing, as the list must have exactly six entries.
        string[] expected = [$"Site from {Local(1)}", $"{Local(1)} = 0", $"{Local(2)} = 1", $"{Local(3)} = 2", $"{Local(4)} = 3", "Flow, Power, forecast 42"];
        Assert.Equal(expected, ReadDocx(await Generate(generation, docxQuery)));
        using var pdf = PdfDocument.Open(await Generate(generation, pdfQuery));
        // The text of all pages is joined, so a line's page or position does not matter; each
        // expected line only has to occur somewhere.
        var pdfText = string.Concat(pdf.GetPages().Select(page => page.Text));
        // Culture date formats can contain non-breaking spaces, which the PDF output writes as
        // plain spaces, so each line is mapped the same way first.
        Assert.All(expected, line => Assert.Contains(Plain(line), pdfText));
        // The file name joins the report name and the entity name with an underscore and adds the
        // format's extension.
        Assert.Equal("Daily_Site.docx", await generation.GenerateFileNameAsync(docxQuery));
        Assert.Equal("Daily_Site.pdf", await generation.GenerateFileNameAsync(pdfQuery));

        // Delete returns true for an existing report, after which the node lists nothing.
        Assert.True(await reports.DeleteAsync(report.Id));
        Assert.Empty(await reports.GetAllAsync(new DynamicReportQuery { HierarchyNode = workspace.Site }));
    }

    /// <summary>
    /// Each case reads Flow's threshold samples from Start plus fromHour to Start plus toHour; in
    /// the first case the samples at hours 4 and 5 fall inside, and the value 3 of the sample at
    /// hour 3 is repeated at 03:30 while 5 is repeated at 05:30.
    /// </summary>
    [Theory]
    [InlineData(3.5, 5.5, "03:30=3 04:00=4 05:00=5 05:30=5")] // the value in force is carried to the start and to the end
    [InlineData(3.25, 3.75, "03:15=3 03:45=3")] // no sample in the period: the value in force at both ends
    [InlineData(3, 5, "03:00=3 04:00=4 05:00=5")] // samples at both ends: nothing added
    public async Task ThresholdSamplesCarryTheValueInForceToThePeriodsEnds(double fromHour, double toHour, string expected)
    {
        using var host = NewHost();
        var workspace = new TestWorkspace(host);

        var samples = (await Query(host, workspace.Site, fromHour, toHour)).GetThresholdDataSamples("Flow");

        // Each sample becomes HH:mm=value joined by spaces, so order, count, times and values are
        // checked in one comparison.
        Assert.Equal(expected, string.Join(" ", samples.Select(s => $"{s.Time:HH:mm}={s.Value}")));
    }

    [Fact]
    public async Task MergeGivesOneRowPerTimeAndOneColumnPerExistingSeries()
    {
        using var host = NewHost();
        var workspace = new TestWorkspace(host);
        // Power gets an extra sample between its hourly ones, which adds a row at a time where
        // Flow has no sample.
        workspace.Power.AddSamples(new DataSample<double>(TestWorkspace.Start.AddHours(28.5), 20));
        var query = await Query(host, workspace.Site, 28, 30);

        // "Nope" names no series of the site, so it yields no column: row[1] is Power's and the
        // metadata has two entries.
        var merged = query.MergeDataSamples(query.GetDataSamples("Flow"), query.GetDataSamples("Nope"), query.GetDataSamples("Power"));

        // 03:00 is the value in force at the start; Flow has a missing sample at 05:00 and none at 04:30; Power is shown in W.
        string Cell(DynamicReportDataSample? sample) => sample is null ? "-" : sample.Value?.ToString(CultureInfo.InvariantCulture) ?? "missing";
        // Power's stored 20 shows as 20000, so values are converted into the display unit listed
        // in the metadata.
        Assert.Equal(
            ["03:00 3 13000", "04:00 4 14000", "04:30 - 20000", "05:00 missing 15000", "06:00 6 16000"],
            merged.Select(row => $"{row.Time:HH:mm} {Cell(row[0])} {Cell(row[1])}"));
        Assert.Equal(["Flow m3/h", "Power W"], merged.Metadata.Select(m => $"{m.Name} {m.DisplayUnit.Symbol}"));
    }

    [Fact]
    public async Task AllowedTypesAreTheConcreteTypesDerivedFromTheHostsTypes()
    {
        // Allowing Entity brings in concrete types derived from it, such as ScalarTimeSeries and
        // TestSite; TestPlant is reached both through Entity and directly yet listed once, and
        // TestArea, being abstract, is left out.
        using var host = NewHost(null, typeof(Entity), typeof(TestPlant));

        var types = await host.Get<IDynamicReportEntityProvider>().GetAllowedTypesAsync();

        Assert.All(types, type => Assert.False(type.ClrType.IsAbstract));
        Assert.Single(types, type => type.ClrType == typeof(TestPlant));
        Assert.Contains(types, type => type.ClrType == typeof(ScalarTimeSeries));
        // A type's Code is its full name, while its display name is the short class name.
        var site = Assert.Single(types, type => type.Code == typeof(TestSite).FullName);
        Assert.Equal(nameof(TestSite), site.DisplayName.Value);
    }

    [Fact]
    public async Task LooksEntitiesUpUnderANode()
    {
        using var host = NewHost(null, typeof(TestSite));
        var workspace = new TestWorkspace(host);
        var hierarchy = host.Get<HierarchyStore>();
        // The added nodes are TestPlant entities, which derive from TestSite through TestArea, so
        // they match the site type used below.
        EntityHierarchyNode Add(string name, Guid parentId) =>
            hierarchy.AddNode(DefaultHierarchyDefinitions.WorkspaceHierarchy, new EntityHierarchyNode(new TestPlant { Name = name }), parentId);
        // The tree: A and C directly under the site, B under A.
        var a = Add("A", workspace.Site.Id);
        var b = Add("B", a.Id);
        var c = Add("C", workspace.Site.Id);
        var provider = host.Get<IDynamicReportEntityProvider>();
        var siteType = typeof(TestSite).FullName!;
        Task<EntityHierarchyNode> Get(HierarchyNode parent, HierarchyNode node, string type = "") =>
            provider.GetAsync(new() { ParentHierarchyNodeId = parent.Id, EntityHierarchyNodeId = node.Id, EntityType = type == "" ? siteType : type });

        // The list includes the parent itself and goes level by level: the site, then its children
        // A and C, then B one level further down.
        var all = await provider.GetAllAsync(new() { ParentHierarchyNodeId = workspace.Site.Id, EntityType = siteType });

        Assert.Equal(["Site", "A", "C", "B"], all.Select(node => node.Name));
        Assert.Same(b, await Get(workspace.Site, b));
        // B is not below C, so the lookup under C returns null rather than throwing.
        Assert.Null(await Get(c, b));
        // The Flow series sits under the site but is not of the site type, so it is not returned.
        Assert.Null(await Get(workspace.Site, new EntityHierarchyNode(workspace.Flow)));
        // ScalarTimeSeries is not among this host's allowed types and "Nope" names no type; both
        // raise ArgumentException instead of returning null.
        await Assert.ThrowsAsync<ArgumentException>(() => Get(workspace.Site, b, typeof(ScalarTimeSeries).FullName!));
        await Assert.ThrowsAsync<ArgumentException>(() => provider.GetAllAsync(new() { ParentHierarchyNodeId = workspace.Site.Id, EntityType = "Nope" }));

        // The single lookup sees the parent through the host's hierarchy view, as the list does.
        var seen = new List<Guid>();
        // A provider built by hand around a NodeHierarchyExtractor for A, whose callback appends
        // the node ids it is given to seen.
        var viewed = new DynamicReportEntityProvider(host.Get<DynamicReportEntityTypeFilterService>(), host.Get<IHierarchyService>(), new NodeHierarchyExtractor(a.Id, seen.AddRange));
        Assert.Same(b, await viewed.GetAsync(new() { ParentHierarchyNodeId = a.Id, EntityHierarchyNodeId = b.Id, EntityType = siteType }));
        // seen holds A's id and then B's, so the parent and the found node both went through the
        // extractor.
        Assert.Equal([a.Id, b.Id], seen);
    }

    /// <summary>A host that allows the given entity types in dynamic reports.</summary>
    private static TestHost NewHost(Dictionary<string, string?>? settings = null, params Type[] entityTypes) =>
        new(new Dictionary<string, string?>(settings ?? []) { ["Host:Now"] = "2024-03-04T00:00:00Z" }, services =>
            services.Configure<DynamicReportEntityTypeFilterOptions>(options =>
            {
                // Each given type becomes one filter; Host:Now is written after the caller's
                // settings are copied, so it overrides any value they give.
                foreach (var type in entityTypes)
                {
                    options.EntityTypes.Add(new DynamicReportEntityTypeFilter(type));
                }
            }));

    /// <summary>
    /// Cast to the concrete QueryDataSource so tests can call its threshold and merge methods; the
    /// period starts fromHour and ends toHour hours after Start, so 3.5 means three and a half
    /// hours after Start.
    /// </summary>
    private static async Task<QueryDataSourceFactory.QueryDataSource> Query(TestHost host, EntityHierarchyNode node, double fromHour, double toHour) =>
        (QueryDataSourceFactory.QueryDataSource)await host.Get<QueryDataSourceFactory>().CreateAsync(new DynamicReportGenerationParameters
        {
            EntityNode = node,
            Period = new() { StartTime = TestWorkspace.Start.AddHours(fromHour), EndTime = TestWorkspace.Start.AddHours(toHour) },
        });

    /// <summary>
    /// The generated bytes are taken from the memory stream only after GenerateAsync has completed.
    /// </summary>
    private static async Task<byte[]> Generate(IDynamicReportGenerationService generation, DynamicReportGenerationQuery query)
    {
        using var output = new MemoryStream();
        await generation.GenerateAsync(query, output);
        return output.ToArray();
    }

    /// <summary>A minimal .docx: its parts list, its relation to the document, one paragraph of one run per text.</summary>
    private static byte[] Docx(params string[] paragraphs)
    {
        // Namespaces of the content types part and of the package relationships part.
        XNamespace types = "http://schemas.openxmlformats.org/package/2006/content-types";
        XNamespace relations = "http://schemas.openxmlformats.org/package/2006/relationships";
        using var stream = new MemoryStream();
        // The archive is disposed at the end of this block, before stream.ToArray, because the
        // zip's central directory is written on dispose; without it the bytes would not open as a
        // package.
        using (var zip = new ZipArchive(stream, ZipArchiveMode.Create))
        {
            // Three parts: the content types naming the main document, the package relationship
            // pointing to it, and the document with one paragraph of one run per text.
            foreach (var (name, root) in new[]
            {
                ("[Content_Types].xml", new XElement(types + "Types",
                    new XElement(types + "Default", new XAttribute("Extension", "rels"), new XAttribute("ContentType", "application/vnd.openxmlformats-package.relationships+xml")),
                    new XElement(types + "Override", new XAttribute("PartName", "/word/document.xml"),
                        new XAttribute("ContentType", "application/vnd.openxmlformats-officedocument.wordprocessingml.document.main+xml")))),
                ("_rels/.rels", new XElement(relations + "Relationships", new XElement(relations + "Relationship", new XAttribute("Id", "rId1"),
                    new XAttribute("Type", "http://schemas.openxmlformats.org/officeDocument/2006/relationships/officeDocument"), new XAttribute("Target", "word/document.xml")))),
                ("word/document.xml", new XElement(W + "document", new XElement(W + "body",
                    paragraphs.Select(text => new XElement(W + "p", new XElement(W + "r", new XElement(W + "t", text))))))),
            })
            {
                // Each entry stream is closed before the next entry is created, since a ZipArchive
                // in create mode allows only one open entry at a time.
                using var part = zip.CreateEntry(name).Open();
                root.Save(part);
            }
        }

        return stream.ToArray();
    }

    private static List<string> ReadDocx(byte[] file)
    {
        // Only word/document.xml is read; the null-forgiving operator makes a missing part fail
        // with an exception.
        using var zip = new ZipArchive(new MemoryStream(file));
        using var part = zip.GetEntry("word/document.xml")!.Open();
        // A paragraph's text is all its w:t values joined, so a line the generator split across
        // several runs still compares as one string.
        return XDocument.Load(part).Descendants(W + "p").Select(p => string.Concat(p.Descendants(W + "t").Select(t => t.Value))).ToList();
    }

    /// <summary>The text as the PDF's standard font writes it: every space a plain one.</summary>
    private static string Plain(string text) => new(text.Select(c => char.IsWhiteSpace(c) ? ' ' : c).ToArray());
}
