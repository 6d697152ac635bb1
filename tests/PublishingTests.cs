/*
 * Covers scheduled publishing of saved reports by email. CreateAsync saves a daily report in
 * French on a workspace's Flow series, with a fixed clock, mail templates and an error-capturing
 * logger. Subscribe adds email subscriptions, PublishAtAsync moves the host's clock to a date and
 * runs the publisher once, and Mails loads the messages the host wrote as .eml files. ProgressLog
 * and ErrorLog record what the publisher reports, so tests check rendered attachments, renderings
 * shared between subscribers, failed deliveries and how the next publication date moves.
 */
using Lordetro.Em2s.Application.Reporting.Storage;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using MimeKit;
using NPOI.XSSF.UserModel;

namespace Lordetro.Em2s.Application.Reporting.Tests;

public class PublishingTests
{
    // A daily report saved at Created is first due at Due; its data is rendered at Due - 1 s.
    private const string Created = "2024-03-01T12:00:00Z";
    /// <summary>
    /// The first midnight after Created, in UTC.
    /// </summary>
    private static readonly DateTime Due = new(2024, 3, 2, 0, 0, 0, DateTimeKind.Utc);

    [Fact]
    public async Task ADueSubscriptionIsMailedFromTheTemplateWithTheRenderedReportAndMovesOn()
    {
        var (host, reportId, _) = await CreateAsync(new() { ["Host:Users:alice:Email"] = "alice@example.com" });
        // The host is disposed at the end of the test through this using.
        using var _host = host;
        var subscriptions = host.Get<IReportSubscriptionService>();
        var subscription = await Subscribe(host, reportId, "alice", ReportFileFormat.Excel);
        // Saved at Created, the subscription is first due at the end of the report's day, Due.
        Assert.Equal(Due, subscription.NextPublication);
        Assert.Single(await subscriptions.ListAsync(new() { SubscriptionId = subscription.Id }));
        Assert.Single(await subscriptions.ListAsync(new() { ReportId = reportId }));
        Assert.Empty(await subscriptions.ListAsync(new() { Subscriber = "bob" }));
        // A bound one second before Due leaves the subscription out, so subscriptions due after
        // the bound are not listed.
        Assert.Empty(await subscriptions.ListAsync(new() { MaxNextPublication = Due.AddSeconds(-1) }));

        var progress = await PublishAtAsync(host, Due);

        var mail = Assert.Single(Mails(host));
        Assert.Equal("alice@example.com", mail.To.Mailboxes.Single().Address);
        // The fr-FR template is used because the report's language is fr-FR, with ReportName
        // filled from the report and ApplicationName from Host:SiteApplication:Name.
        Assert.Equal("Rapport Daily (Em2s)", mail.Subject);
        Assert.Equal("Ci-joint Daily.", mail.TextBody);
        var attachment = Assert.Single(mail.Attachments.OfType<MimePart>());
        // The file name carries the day the data covers, the day before Due, since the data is
        // rendered at Due minus one second.
        Assert.Equal("Daily_2024-03-01.xlsx", attachment.FileName);
        using var content = new MemoryStream();
        attachment.Content.DecodeTo(content);
        content.Position = 0;
        var sheet = new XSSFWorkbook(content).GetSheetAt(0);
        // Excel holds the times as OLE Automation numbers, so the row for Start plus five hours is
        // found by comparing with ToOADate within 1e-6 of a day; rows can be null, hence the
        // pattern check.
        var fiveOClock = Enumerable.Range(0, sheet.LastRowNum + 1).Select(sheet.GetRow)
            .Single(row => row?.GetCell(0) is { CellType: NPOI.SS.UserModel.CellType.Numeric } cell
                && Math.Abs(cell.NumericCellValue - TestWorkspace.Start.AddHours(5).ToOADate()) < 1e-6);
        // Flow's value at that hour is 5, in the column next to the time.
        Assert.Equal(5, fiveOClock.GetCell(1).NumericCellValue);

        // Progress is reported as (done, total) pairs, here counting from none to one of one.
        Assert.Equal([(0, 1), (1, 1)], progress);
        var published = Assert.Single(await subscriptions.ListAsync(new() { Subscriber = "alice" }));
        Assert.Equal(Due, published.LastPublication);
        // The next publication moves one day, the report's period, past the due date just
        // published.
        Assert.Equal(Due.AddDays(1), published.NextPublication);
        // Delete returns true for an existing subscription.
        Assert.True(await subscriptions.DeleteAsync(subscription.Id));
        Assert.Empty(await subscriptions.ListAsync(new() { ReportId = reportId }));
    }

    [Fact]
    public async Task SubscriptionsDueAtOneDateForOneReportShareOneRenderingPerFileFormat()
    {
        var (host, reportId, _) = await CreateAsync(new()
        {
            ["Host:Users:alice:Email"] = "alice@example.com",
            ["Host:Users:bob:Email"] = "bob@example.com",
            ["Host:Users:carol:Email"] = "carol@example.com",
            ["Host:Users:dave:Email"] = "dave@example.com",
        });
        using var _host = host;
        await Subscribe(host, reportId, "alice", ReportFileFormat.Excel);
        await Subscribe(host, reportId, "bob", ReportFileFormat.Excel);
        await Subscribe(host, reportId, "carol", ReportFileFormat.Pdf);
        // Moving the clock half a day past Due before the fourth subscription makes its first due
        // date one day later than the others'.
        host.Configuration["Host:Now"] = "2024-03-02T12:00:00Z";
        await Subscribe(host, reportId, "dave", ReportFileFormat.Excel);

        // Publishing a day after Due finds all four due: three since Due and one since now.
        var progress = await PublishAtAsync(host, Due.AddDays(1));

        // Each rendering is logged with its format and the time the data is rendered at; ordering
        // by time then format makes the check independent of rendering order.
        var renderings = (await host.Get<IReportLogService>().GetLogsAsync(reportId, default))
            .Select(log => (log.Format, log.Parameters!.Date)).OrderBy(r => r.Date).ThenBy(r => r.Format);
        // The two Excel subscriptions due at Due share one rendering, the PDF one has its own, and
        // the later subscription gets a separate Excel rendering: three renderings for four mails.
        Assert.Equal([(".pdf", Due.AddSeconds(-1)), (".xlsx", Due.AddSeconds(-1)), (".xlsx", Due.AddDays(1).AddSeconds(-1))], renderings);
        // Keyed by the local part of each recipient's address.
        var files = Mails(host).ToDictionary(m => m.To.Mailboxes.Single().LocalPart, m => m.Attachments.OfType<MimePart>().Single().FileName);
        Assert.Equal("Daily_2024-03-01.xlsx", files["alice"]);
        Assert.Equal("Daily_2024-03-01.xlsx", files["bob"]);
        Assert.Equal("Daily_2024-03-01.pdf", files["carol"]);
        Assert.Equal("Daily_2024-03-02.xlsx", files["dave"]);
        // The recorded pairs are compared in the order they were reported.
        Assert.Equal([(0, 2), (1, 2), (1, 1)], progress);
    }

    [Fact]
    public async Task AMailGoesToTheChannelAddressElseTheUserAddressAndAnyOtherSubscriberIsLoggedAndMovesOn()
    {
        var (host, reportId, log) = await CreateAsync(new()
        {
            ["Host:Users:alice:Email"] = "alice@example.com",
            ["Host:Users:carol:Email"] = "carol@example.com",
            ["Host:Users:bob:Email"] = "not an address",
        });
        using var _host = host;
        await Subscribe(host, reportId, "alice", ReportFileFormat.Excel);
        // An address on the channel is used instead of the user's configured one.
        await Subscribe(host, reportId, "carol", ReportFileFormat.Excel, "carol.box@example.com");
        // A configured email that is not a valid address is logged as an error naming the
        // subscriber and the value.
        await Subscribe(host, reportId, "bob", ReportFileFormat.Excel);
        // This subscriber has no configured email at all, which is logged too.
        await Subscribe(host, reportId, "dave", ReportFileFormat.Excel);

        await PublishAtAsync(host, Due);

        // Only the two deliverable mails are written; ordering the addresses makes the check
        // ignore send order.
        Assert.Equal(["alice@example.com", "carol.box@example.com"], Mails(host).Select(m => m.To.Mailboxes.Single().Address).Order());
        // ErrorLog keeps error-level entries only, one per failed subscriber here.
        Assert.Equal(2, log.Errors.Count);
        Assert.Contains(log.Errors, e => e.Contains("'bob'") && e.Contains("not an address"));
        Assert.Contains(log.Errors, e => e.Contains("'dave'"));
        // Failed subscribers still move on by one day, so a failure does not leave them due again
        // at once.
        Assert.All(await host.Get<IReportSubscriptionService>().ListAsync(new()), s => Assert.Equal(Due.AddDays(1), s.NextPublication));
    }

    [Theory]
    [InlineData(null, 24)]
    [InlineData(ReportPeriodType.Hour, 1)]
    public async Task TheNextPublicationIsOnePeriodAfterTheDueDateAndTheSubscriptionsPeriodWins(ReportPeriodType? subscriptionPeriod, int hours)
    {
        var (host, reportId, _) = await CreateAsync(new() { ["Host:Users:alice:Email"] = "alice@example.com" });
        using var _host = host;
        var subscription = await Subscribe(host, reportId, "alice", ReportFileFormat.Excel);
        if (subscriptionPeriod is { } periodType)
        {
            // The creation request carries no period: a subscription with its own one comes from the host's storage.
            var stored = host.Get<InMemoryReportingStore>().Subscriptions;
            // Replaces the stored entry, keeping its id, report, subscriber and channel, but
            // marking the period as custom with the given type.
            stored[subscription.Id] = new ReportSubscription
            {
                Id = subscription.Id, ReportId = reportId, Subscriber = "alice", FileFormat = ReportFileFormat.Excel, IsCustomPeriod = true,
                Period = new ReportPeriod { PeriodType = periodType }, NextPublication = Due, PublishingChannel = subscription.PublishingChannel
            };
        }

        // Publishing three days late still sets the next publication one period after the due
        // date, not after now: Due plus 24 hours with the report's day, Due plus one hour with the
        // subscription's own Hour.
        await PublishAtAsync(host, Due.AddDays(3));

        var published = Assert.Single(await host.Get<IReportSubscriptionService>().ListAsync(new()));
        // LastPublication records the due date, not the clock at publishing time.
        Assert.Equal(Due, published.LastPublication);
        Assert.Equal(Due.AddHours(hours), published.NextPublication);
    }

    private static async Task<(TestHost Host, Guid ReportId, ErrorLog Log)> CreateAsync(Dictionary<string, string?> settings)
    {
        // Written into the caller's dictionary, so these keys replace any the caller gave.
        settings["Host:Now"] = Created;
        settings["Host:SiteApplication:Name"] = "Em2s";
        // Templates exist for en-US and fr-FR, and only fr-FR has a body; the report below is in
        // fr-FR, which selects that pair.
        settings["Host:NotificationTemplates:em2s-report-subscription:en-US:Subject"] = "Report {ReportName}";
        settings["Host:NotificationTemplates:em2s-report-subscription:fr-FR:Subject"] = "Rapport {ReportName} ({ApplicationName})";
        settings["Host:NotificationTemplates:em2s-report-subscription:fr-FR:Body"] = "Ci-joint {ReportName}.";
        var log = new ErrorLog();
        // The ErrorLog is registered as a logger provider, so errors logged anywhere in the host
        // end up in its list.
        var host = new TestHost(settings, services => services.AddSingleton<ILoggerProvider>(log));
        var workspace = new TestWorkspace(host);
        // A daily report on the Flow series with dates, original values and no aggregations.
        var reference = await host.Get<IReportService>().SaveAsync(new ReportCreationRequest
        {
            Name = "Daily",
            ParentId = workspace.Site.Id,
            Period = new ReportPeriod { PeriodType = ReportPeriodType.Day },
            LanguageCode = "fr-FR",
            TimeSeriesCollection = new()
            {
                TimeSeries =
                [
                    new() { DataSource = new DefaultReportDataSource { Id = workspace.Flow.Id.ToString() }, IncludeDate = true, DisplayValueType = ReportTimeSeriesDisplayValueType.Original, Aggregations = [] }
                ]
            }
        }, "alice");
        return (host, reference.Id, log);
    }

    /// <summary>
    /// A null channelEmail leaves the channel without an address, so the subscriber's configured
    /// email is used.
    /// </summary>
    private static Task<ReportSubscription> Subscribe(TestHost host, Guid reportId, string subscriber, ReportFileFormat format, string? channelEmail = null)
        => host.Get<IReportSubscriptionService>().CreateAsync(new()
        {
            ReportId = reportId, Subscriber = subscriber, FileFormat = format, PublishingChannel = new EmailReportPublishingChannel { UserEmail = channelEmail }
        });

    private static async Task<List<(int, int)>> PublishAtAsync(TestHost host, DateTime now)
    {
        // The "O" format keeps the UTC kind and full precision, so the host's clock reads exactly
        // the given instant.
        host.Configuration["Host:Now"] = now.ToString("O");
        var progress = new ProgressLog();
        await host.Get<IReportPublisher>().PublishAsync(progress);
        return progress.Reports;
    }

    private static List<MimeMessage> Mails(TestHost host)
        => Directory.GetFiles(Path.Combine(host.OutputDirectory, "mail"), "*.eml").Select(f => MimeMessage.Load(f)).ToList();

    private sealed class ProgressLog : IProgress
    {
        public List<(int, int)> Reports { get; } = [];

        /// <summary>
        /// Each call is appended, so the order of reports is kept.
        /// </summary>
        public void Report(int done, int total) => this.Reports.Add((done, total));
    }

    private sealed class ErrorLog : ILoggerProvider, ILogger
    {
        public List<string> Errors { get; } = [];

        /// <summary>
        /// One instance acts as both provider and logger for every category, so all errors land in
        /// one list.
        /// </summary>
        public ILogger CreateLogger(string categoryName) => this;

        public IDisposable? BeginScope<TState>(TState state) where TState : notnull => null;

        /// <summary>
        /// Only Error and Critical pass.
        /// </summary>
        public bool IsEnabled(LogLevel logLevel) => logLevel >= LogLevel.Error;

        public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception? exception, Func<TState, Exception?, string> formatter)
        {
            if (this.IsEnabled(logLevel))
                this.Errors.Add($"{formatter(state, exception)} {exception?.Message}");
        }

        public void Dispose()
        {
        }
    }
}
