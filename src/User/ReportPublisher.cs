/*
 * Publishes report subscriptions whose next publication is due. PublishAsync loads them, groups
 * them by scheduled date and then by report, and handles the groups in date order. PublishReport
 * renders each report once per file format and data filter, then passes the file to the channel
 * handler matching each subscription. Finally it records the last and next publication dates.
 */
using Microsoft.Extensions.Logging;
using RallavikSystems.Em2s;
using Lordetro.Em2s.Application.Notification.Template;
using Lordetro.Em2s.Application.Reporting;

namespace Lordetro.Em2s.Application.Reporting.User;

public class ReportPublisher : IReportPublisher
{
    #region Fields

    private readonly ILogger<ReportPublisher> logger;
    private readonly ITimeService timeService;
    private readonly IReportSubscriptionService subscriptionsService;
    private readonly IReportExecutionService executionService;
    private readonly IReportService reportService;
    /// <summary>
    /// The order of this sequence decides precedence: the first handler whose CanHandle accepts a
    /// channel is used.
    /// </summary>
    private readonly IEnumerable<IReportPublishingChannelHandler> handlers;
    #endregion

    #region Constructors

    public ReportPublisher(
        ILogger<ReportPublisher> logger,
        ITimeService timeService,
        IReportSubscriptionService subscriptionsService,
        IReportExecutionService executionService,
        IReportService reportService,
        IEnumerable<IReportPublishingChannelHandler> handlers
        )
    {
        this.logger = logger;
        this.timeService = timeService;
        this.subscriptionsService = subscriptionsService;
        this.executionService = executionService;
        this.handlers = handlers;
        this.reportService = reportService;
    }

    #endregion

    #region Methods

    public async Task PublishAsync(IProgress progress, CancellationToken cancellationToken = default)
    {
        DateTime now = timeService.GetCurrentUtcTime();
        // The current UTC time is the upper bound on NextPublication for the subscriptions to
        // publish.
        var query = new ReportSubscriptionsQuery { MaxNextPublication = now };
        var subscriptions = await subscriptionsService.ListAsync(query, cancellationToken);
        logger.LogDebug("Found {NbSubscriptions} report subscriptions to be published...", subscriptions.Count);

        // For example, A and B for report R at 08:00 and C for report S at 09:00 form (08:00, R,
        // [A, B]) and (09:00, S, [C]). OrderBy is stable, so reports sharing a date keep their
        // first-seen order.
        var publishGroups = (from subscriptionsByDate in subscriptions.GroupBy(subscription => subscription.NextPublication)
                             from subscriptionsByReport in subscriptionsByDate.GroupBy(subscription => subscription.ReportId)
                             select (subscriptionsByDate.Key, subscriptionsByReport.Key, subscriptionsByReport)).OrderBy(p => p.Item1).ToArray();

        for (var index = 0; index < publishGroups.Length; ++index)
        {
            // Progress is reported before each group, so the last group shows Length-1 of Length;
            // the final Report(1, 1) marks completion, even when there were no groups.
            progress.Report(index, publishGroups.Length);
            var (publicationDate, reportId, subscriptionsByReport) = publishGroups[index];
            await PublishReport(reportId, publicationDate, subscriptionsByReport, cancellationToken);
        }

        progress.Report(1, 1);
    }

    private async Task PublishReport(Guid reportId, DateTime publicationDate, IEnumerable<ReportSubscription> subscriptions, CancellationToken cancellationToken)
    {
        using IDisposable? loggingScope = logger.BeginScope(new Dictionary<string, object>
        {
            { "ReportId", reportId }
        });

        Report report = await reportService.GetAsync(ReportConstants.DefaultReportHierarchy, reportId, ReportQueryExpandType.Minimal, cancellationToken);
        // Rendering uses one second before the scheduled date, for example 08:00:00 renders as of
        // 07:59:59.
        DateTime renderDate = publicationDate.AddSeconds(-1);

        // Subscribers sharing a file format and data filter receive the same rendered file, so
        // each combination is generated only once.
        var subscriptionsGroupByFileFormatAndDataFilter = subscriptions.GroupBy(subscription => (subscription.FileFormat, subscription.DataFilterId));

        foreach (var subscriptionsGroup in subscriptionsGroupByFileFormatAndDataFilter)
        {
            ReportFileFormat reportFileFormat = subscriptionsGroup.Key.FileFormat;
            string? dataFilterId = subscriptionsGroup.Key.DataFilterId;
            // Excel produces .xlsx; every other format falls back to .pdf.
            string fileExtension = reportFileFormat == ReportFileFormat.Excel ? ".xlsx" : ".pdf";

            logger.LogDebug("Generating report {ReportId} with following parameters: [FileFormat: {FileFormat}] [DataFilterId: {DataFilterId}]", report.Id, reportFileFormat, dataFilterId);
            // A rendering failure is not caught here and propagates out of the whole run, unlike a
            // delivery failure below.
            ReportGenerationResult result = await executionService.RenderAsync(ReportConstants.DefaultReportHierarchy, reportId, fileExtension, renderDate, dataFilterId, cancellationToken);
            foreach (ReportSubscription subscription in subscriptionsGroup)
            {
                using IDisposable? subscriptionLoggingScope = logger.BeginScope(new Dictionary<string, object>
                {
                    { "SubscriptionId", subscription.Id },
                    { "Subscriber", subscription.Subscriber }
                });

                // A subscription's own period overrides the report's. This conversion sits outside
                // the try block, so an invalid period type propagates out of the run.
                RecurringPeriod period = (subscription.Period ?? report.Period).ToRecurringPeriod();

                try
                {
                    var publishingContext = new ReportPublishingContext
                    {
                        SubscriptionId = subscription.Id,
                        Subscriber = subscription.Subscriber,
                        PublicationDate = publicationDate,
                        Report = report,
                        GeneratedReport = result,
                        Period = period
                    };

                    IReportPublishingChannelHandler handler = GetChannelHandler(subscription);
                    await handler.HandleAsync(publishingContext, subscription.PublishingChannel, cancellationToken);
                }
                catch (Exception ex)
                {
                    // Delivery errors, including having no matching handler, are only logged so
                    // the remaining subscriptions are still processed.
                    logger.LogError(ex, "An error occured while publishing the subscription {SubscriptionId}.", subscription.Id);
                }

                // The state is updated whether or not delivery succeeded. The next date is
                // computed from the scheduled date, not the current time, in the service's time
                // zone.
                var publishingStateUpdateRequest = new ReportSubscriptionPublishingStateUpdateRequest
                {
                    SubscriptionId = subscription.Id,
                    LastPublication = publicationDate,
                    NextPublication = period.GetNext(publicationDate, timeService.TimeZone)
                };
                await subscriptionsService.UpdatePublishingState(publishingStateUpdateRequest, cancellationToken);
            }
        }
    }

    private IReportPublishingChannelHandler GetChannelHandler(ReportSubscription subscription)
    {
        // First throws InvalidOperationException when no handler accepts the channel.
        return handlers.First(p => p.CanHandle(subscription.PublishingChannel));
    }

    #endregion
}
