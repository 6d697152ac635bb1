/*
 * Exposes the same four subscription operations as IReportSubscriptionRepository, with identical
 * signatures, including the bool from DeleteAsync.
 */
namespace Lordetro.Em2s.Application.Reporting.User;

public interface IReportSubscriptionService
{
    Task<IReadOnlyCollection<ReportSubscription>> ListAsync(ReportSubscriptionsQuery query, CancellationToken cancellationToken = default);
    Task<ReportSubscription> CreateAsync(ReportSubscriptionCreationRequest request, CancellationToken cancellationToken = default);
    Task<bool> DeleteAsync(Guid subscriptionId, CancellationToken cancellationToken = default);

    Task UpdatePublishingState(ReportSubscriptionPublishingStateUpdateRequest request, CancellationToken cancellationToken = default);
}
