/*
 * Handles report subscriptions by passing each operation (listing by query, creating, deleting and
 * updating the publishing state) straight to the injected subscription repository. It adds no
 * checks or changes of its own, so all filtering and persistence rules live in the repository.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Lordetro.Em2s.Application.Reporting.User
{
    internal class ReportSubscriptionService : IReportSubscriptionService
    {
        /// <summary>
        /// This field is public, so other code can reach the repository directly.
        /// </summary>
        public readonly IReportSubscriptionRepository reportSubscriptionRepository;

        public ReportSubscriptionService(IReportSubscriptionRepository reportSubscriptionRepository)
        {
            this.reportSubscriptionRepository = reportSubscriptionRepository;
        }

        ///<inheritdoc/>
        public Task<IReadOnlyCollection<ReportSubscription>> ListAsync(ReportSubscriptionsQuery query, CancellationToken cancellationToken = default)
        {
            return reportSubscriptionRepository.ListAsync(query, cancellationToken);
        }

        /// <inheritdoc />
        public Task<ReportSubscription> CreateAsync(ReportSubscriptionCreationRequest request, CancellationToken cancellationToken = default)
        {
            return reportSubscriptionRepository.CreateAsync(request, cancellationToken);
        }

        /// <inheritdoc />
        public Task<bool> DeleteAsync(Guid subscriptionId, CancellationToken cancellationToken = default)
        {
            // The repository's boolean is returned unchanged.
            return reportSubscriptionRepository.DeleteAsync(subscriptionId, cancellationToken);
        }

        /// <inheritdoc />
        public Task UpdatePublishingState(ReportSubscriptionPublishingStateUpdateRequest request, CancellationToken cancellationToken = default)
        {
            // The request holds the new last and next publication dates. They are applied exactly
            // as given.
            return reportSubscriptionRepository.UpdatePublishingState(request, cancellationToken);
        }
    }
}
