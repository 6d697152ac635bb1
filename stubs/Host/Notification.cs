// Stand-in for the host platform's notification module (not available here).
namespace Lordetro.Em2s.Application.Notification;

/// <summary>A rendered notification: its title, its content and the content's text subtype.</summary>
public sealed class NotificationRender
{
    public required string Title { get; init; }

    public required string Content { get; init; }

    public string? ContentType { get; init; }
}
