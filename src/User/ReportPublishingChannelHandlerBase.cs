/*
 * Adapts a typed channel handler to the untyped interface: CanHandle tests the channel's runtime
 * type, and the untyped HandleAsync casts and forwards. That cast throws InvalidCastException for
 * a channel CanHandle would reject.
 */
namespace Lordetro.Em2s.Application.Reporting.User;

public abstract class ReportPublishingChannelHandlerBase<T> : IReportPublishingChannelHandler
    where T : ReportPublishingChannelBase
{
    #region Methods

    public abstract Task HandleAsync(ReportPublishingContext context, T options, CancellationToken cancellationToken = default);

    public bool CanHandle(ReportPublishingChannelBase options) => options is T;

    public Task HandleAsync(ReportPublishingContext context, ReportPublishingChannelBase options, CancellationToken cancellationToken = default) => HandleAsync(context, (T) options, cancellationToken);

    #endregion
}
