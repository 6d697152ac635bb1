using System.ComponentModel.DataAnnotations;

namespace Lordetro.Em2s.Application.Reporting.User
{
    /// <summary>
    /// Describes the new publishing state to apply on a report subscription.
    /// </summary>
    public class ReportSubscriptionPublishingStateUpdateRequest
    {
        /// <summary>
        /// The unique identifier of the report subscription.
        /// </summary>
        public Guid SubscriptionId { get; init; }

        /// <summary>
        /// The new last publication date.
        /// </summary>
        public DateTime LastPublication { get; init; }

        /// <summary>
        /// The new next publication date.
        /// </summary>
        public DateTime NextPublication { get; init; }
    }
}
