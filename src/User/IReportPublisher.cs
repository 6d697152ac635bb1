/*
 * Publishes reports in one call that takes a progress object and an optional cancellation token.
 */
using RallavikSystems.Em2s;

namespace Lordetro.Em2s.Application.Reporting.User;

public interface IReportPublisher
{
    Task PublishAsync(IProgress progress, CancellationToken cancellationToken = default);
}
