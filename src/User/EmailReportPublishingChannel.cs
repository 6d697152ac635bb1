using Microsoft.Extensions.Options;
using LordetroSmartSolutions.Em2s.CodeAnalyzers.Annotations;

namespace Lordetro.Em2s.Application.Reporting.User;

/// <summary>
/// Publishing channel that delivers subscribed reports by e-mail.
/// </summary>
public sealed class EmailReportPublishingChannel : ReportPublishingChannelBase
{
    /// <summary>
    /// The user email is the email to which the report subscription is published.
    /// </summary>
    public string? UserEmail { get; init; }
}
