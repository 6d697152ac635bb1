using System.ComponentModel.DataAnnotations;

namespace Lordetro.Em2s.Application.Reporting.User
{
    /// <summary>
    /// Represents a report subscription.
    /// </summary>
    public class ReportSubscription
    {
        /// <summary>
        /// The unique identifier of the report subscription.
        /// </summary>
        public Guid Id { get; set; }

        /// <summary>
        /// The unique identifier of the report that is published.
        /// </summary>
        public Guid ReportId { get; set; }

        /// <summary>
        /// The subscriber that will receive report publications.
        /// </summary>
        public string Subscriber { get; init; } = null!;

        /// <summary>
        /// The period to update according to the report.
        /// </summary>
        public ReportPeriod Period { get; init; }

        /// <summary>
        /// Does custom publication channel have custom period.
        /// </summary>
        public bool IsCustomPeriod { get; init; }

        /// <summary>
        /// Output format of the published report file.
        /// </summary>
        public ReportFileFormat FileFormat { get; init; }

        /// <summary>
        /// Optional identifier of a data filter applied to the publication. It is null when no
        /// filter is set.
        /// </summary>
        public string? DataFilterId { get; set; }

        /// <summary>
        /// The last date when the report was published.
        /// </summary>
        public DateTime? LastPublication { get; init; }

        /// <summary>
        /// The next date when the report has to be published.
        /// </summary>
        public DateTime NextPublication { get; init; }

        /// <summary>
        /// The publication channel.
        /// </summary>
        public ReportPublishingChannelBase PublishingChannel { get; set; } = null!;
    }
}
