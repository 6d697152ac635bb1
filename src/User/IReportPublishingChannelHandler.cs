/*
 * CanHandle lets a caller test whether a handler fits the given channel options. HandleAsync then
 * publishes a context through those options.
 */
using System.Threading.Tasks;

namespace Lordetro.Em2s.Application.Reporting.User;

public interface IReportPublishingChannelHandler
{
    bool CanHandle(ReportPublishingChannelBase options);

    Task HandleAsync(ReportPublishingContext context, ReportPublishingChannelBase options, CancellationToken cancellationToken = default);
}
