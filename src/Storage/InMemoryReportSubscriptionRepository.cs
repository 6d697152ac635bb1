/*
 * Keeps report subscriptions in the shared store's Subscriptions dictionary and takes the store's
 * Sync lock around every read and change. Creation looks up the report and derives the first
 * NextPublication from the report's period, the current UTC time and the time service's time zone.
 * UpdatePublishingState later moves the publication times forward by replacing the stored object.
 * Every subscription returned is a new object built by Copy, so callers cannot reach the stored
 * instances.
 */
namespace Lordetro.Em2s.Application.Reporting.Storage;

/// <summary>
/// In-memory report subscriptions; a subscription goes when its report is deleted.
/// </summary>
internal sealed class InMemoryReportSubscriptionRepository : IReportSubscriptionRepository
{
    /// <summary>
    /// Shared with the other in-memory repositories; its dictionaries are only touched while Sync
    /// is held.
    /// </summary>
    private readonly InMemoryReportingStore store;
    /// <summary>
    /// Gives the current UTC time and the time zone used to compute the first publication.
    /// </summary>
    private readonly ITimeService timeService;

    public InMemoryReportSubscriptionRepository(InMemoryReportingStore store, ITimeService timeService)
    {
        this.store = store;
        this.timeService = timeService;
    }

    /// <summary>
    /// Applies every criterion of the query that is set, ordered by next publication.
    /// </summary>
    public Task<IReadOnlyCollection<ReportSubscription>> ListAsync(ReportSubscriptionsQuery query, CancellationToken cancellationToken = default)
    {
        lock (this.store.Sync)
        {
            // All criteria that are set must match, and a null criterion is skipped. For example,
            // a ReportId with MaxNextPublication 10:00 yields that report's subscriptions due at
            // or before 10:00, earliest first. ToList runs inside the lock, so nothing is
            // enumerated after the lock is released.
            IReadOnlyCollection<ReportSubscription> subscriptions = this.store.Subscriptions.Values
                .Where(s => (query.SubscriptionId is null || s.Id == query.SubscriptionId)
                    && (query.ReportId is null || s.ReportId == query.ReportId)
                    && (query.Subscriber is null || s.Subscriber == query.Subscriber)
                    && (query.MaxNextPublication is null || s.NextPublication <= query.MaxNextPublication))
                .OrderBy(s => s.NextPublication)
                .Select(s => Copy(s))
                .ToList();
            return Task.FromResult(subscriptions);
        }
    }

    /// <summary>
    /// The subscription follows the report's period: its first publication is the report period's
    /// next boundary after now. An unknown report throws <see cref="ReportNotFoundException"/>.
    /// </summary>
    public Task<ReportSubscription> CreateAsync(ReportSubscriptionCreationRequest request, CancellationToken cancellationToken = default)
    {
        // Read before the lock is taken, so the time lookup does not run under it.
        var now = this.timeService.GetCurrentUtcTime();

        lock (this.store.Sync)
        {
            // The report check and the Add below happen within one hold of the lock.
            if (!this.store.Reports.TryGetValue(request.ReportId, out var report))
            {
                throw new ReportNotFoundException($"The report '{request.ReportId}' was not found.");
            }

            // Period, IsCustomPeriod and LastPublication are not set and keep their defaults.
            var subscription = new ReportSubscription
            {
                Id = Guid.NewGuid(),
                ReportId = request.ReportId,
                Subscriber = request.Subscriber,
                FileFormat = request.FileFormat,
                DataFilterId = request.DataFilterId,
                PublishingChannel = request.PublishingChannel,
                NextPublication = report.Request.Period.ToRecurringPeriod().GetNext(now, this.timeService.TimeZone)
            };
            // A fresh Guid key, so Add does not collide with an existing entry.
            this.store.Subscriptions.Add(subscription.Id, subscription);

            return Task.FromResult(Copy(subscription));
        }
    }

    /// <summary>
    /// Returns false for an unknown id instead of throwing.
    /// </summary>
    public Task<bool> DeleteAsync(Guid subscriptionId, CancellationToken cancellationToken = default)
    {
        lock (this.store.Sync)
        {
            return Task.FromResult(this.store.Subscriptions.Remove(subscriptionId));
        }
    }

    /// <summary>
    /// An unknown subscription (for example one deleted meanwhile) is left alone.
    /// </summary>
    public Task UpdatePublishingState(ReportSubscriptionPublishingStateUpdateRequest request, CancellationToken cancellationToken = default)
    {
        lock (this.store.Sync)
        {
            if (this.store.Subscriptions.TryGetValue(request.SubscriptionId, out var subscription))
            {
                // Copy applies the request's times with ??, so a null time keeps the stored value
                // and cannot clear it.
                this.store.Subscriptions[subscription.Id] = Copy(subscription, request.LastPublication, request.NextPublication);
            }

            return Task.CompletedTask;
        }
    }

    /// <summary>
    /// With both times null this is a plain copy. Period is duplicated with an empty
    /// with-expression, which is a shallow record copy, and a null Period stays null.
    /// </summary>
    private static ReportSubscription Copy(ReportSubscription subscription, DateTime? lastPublication = null, DateTime? nextPublication = null) => new()
    {
        Id = subscription.Id,
        ReportId = subscription.ReportId,
        Subscriber = subscription.Subscriber,
        Period = subscription.Period is null ? null! : subscription.Period with { },
        IsCustomPeriod = subscription.IsCustomPeriod,
        FileFormat = subscription.FileFormat,
        DataFilterId = subscription.DataFilterId,
        LastPublication = lastPublication ?? subscription.LastPublication,
        NextPublication = nextPublication ?? subscription.NextPublication,
        PublishingChannel = subscription.PublishingChannel
    };
}
