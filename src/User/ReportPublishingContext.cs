/*
 * Carries what a channel handler needs for one subscription delivery: subscriber, report,
 * generated file, scheduled date and recurrence.
 */
namespace Lordetro.Em2s.Application.Reporting.User;

public class ReportPublishingContext
{
    #region Properties

    public Guid SubscriptionId { get; init; }
    public required string Subscriber { get; init; }
    public required Report Report { get; init; }
    public required ReportGenerationResult GeneratedReport { get; init; }
    public DateTime PublicationDate { get; init; }
    public RecurringPeriod Period { get; init; } = default!;

    #endregion
}
