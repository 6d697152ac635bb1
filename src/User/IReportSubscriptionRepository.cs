/*
 * Stores report subscriptions: queries them, creates one from a request, deletes one by id with a
 * bool outcome, and updates publishing state.
 */
namespace Lordetro.Em2s.Application.Reporting.User;

public interface IReportSubscriptionRepository
{
    Task<IReadOnlyCollection<ReportSubscription>> ListAsync(ReportSubscriptionsQuery query, CancellationToken cancellationToken = default);

    Task<ReportSubscription> CreateAsync(ReportSubscriptionCreationRequest request, CancellationToken cancellationToken = default);

    Task<bool> DeleteAsync(Guid subscriptionId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Takes its input as a single request object and returns no result.
    /// </summary>
    Task UpdatePublishingState(ReportSubscriptionPublishingStateUpdateRequest request, CancellationToken cancellationToken = default);
}
