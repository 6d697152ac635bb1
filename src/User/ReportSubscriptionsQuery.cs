namespace Lordetro.Em2s.Application.Reporting.User
{
    /// <summary>
    /// Parameters used to filter the result.
    /// </summary>
    public class ReportSubscriptionsQuery
    {
        /// <summary>
        /// Each filter is optional, and a null value means that criterion is not applied.
        /// </summary>
        public Guid? SubscriptionId { get; init; }

        public Guid? ReportId { get; init; }

        public string? Subscriber { get; init; }

        /// <summary>
        /// Upper bound on NextPublication, for example to select the subscriptions that are due for
        /// publication.
        /// </summary>
        public DateTime? MaxNextPublication { get; init; }
    }
}
