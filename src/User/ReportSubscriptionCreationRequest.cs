using System.ComponentModel.DataAnnotations;

namespace Lordetro.Em2s.Application.Reporting.User
{
    /// <summary>
    /// Contains all data required to create a new report subscription.
    /// </summary>
    public class ReportSubscriptionCreationRequest
    {
        /// <summary>
        /// The unique identifier of the report to publish.
        /// </summary>
        public Guid ReportId { get; init; }

        /// <summary>
        /// The subscriber that will receive report publications.
        /// </summary>
        public string Subscriber { get; init; } = null!;

        /// <summary>
        /// Output format requested for the publications of this subscription.
        /// </summary>
        public ReportFileFormat FileFormat { get; init; }

        /// <summary>
        /// Optional data filter identifier. Null means no filter is requested.
        /// </summary>
        public string? DataFilterId { get; init; }

        /// <summary>
        /// The publication channel.
        /// </summary>
        public ReportPublishingChannelBase PublishingChannel { get; init; } = null!;
    }
}
