// Stand-in for the host platform's notification template rendering (not available here).
using System.Globalization;
using System.Text.RegularExpressions;
using Lordetro.Em2s.Application.Notification;
using Microsoft.Extensions.Configuration;

namespace Lordetro.Em2s.Application.Notification.Template;

/// <summary>The attributes that pick a notification template, e.g. "type" and "lang".</summary>
public sealed class NotificationTemplateDescriptorContext
{
    public IReadOnlyDictionary<string, string> Attributes { get; init; } = new Dictionary<string, string>();
}

public interface INotificationTemplateRenderer
{
    Task<NotificationRender> RenderAsync(object model, NotificationTemplateDescriptorContext context, CancellationToken cancellationToken = default);
}

/// <summary>
/// Renders the template set by the host under "Host:NotificationTemplates:&lt;type&gt;:&lt;lang&gt;"
/// (Subject, Body and an optional ContentType), each "{PropertyName}" filled from the model's
/// public property of that name.
/// </summary>
public sealed partial class ConfigurationNotificationTemplateRenderer : INotificationTemplateRenderer
{
    private readonly IConfiguration configuration;

    public ConfigurationNotificationTemplateRenderer(IConfiguration configuration)
    {
        this.configuration = configuration;
    }

    public Task<NotificationRender> RenderAsync(object model, NotificationTemplateDescriptorContext context, CancellationToken cancellationToken = default)
    {
        context.Attributes.TryGetValue("type", out string? type);
        context.Attributes.TryGetValue("lang", out string? lang);
        IConfigurationSection template = this.configuration.GetSection($"Host:NotificationTemplates:{type}:{lang}");
        if (string.IsNullOrEmpty(type) || string.IsNullOrEmpty(lang) || !template.Exists())
            throw new InvalidOperationException($"No notification template for type '{type}' and language '{lang}'.");

        return Task.FromResult(new NotificationRender
        {
            Title = Fill(template["Subject"], model),
            Content = Fill(template["Body"], model),
            ContentType = template["ContentType"]
        });
    }

    private static string Fill(string? text, object model)
    {
        return Placeholder().Replace(text ?? string.Empty, match =>
            model.GetType().GetProperty(match.Groups[1].Value) is { } property
                ? Convert.ToString(property.GetValue(model), CultureInfo.InvariantCulture) ?? string.Empty
                : match.Value);
    }

    [GeneratedRegex(@"\{(\w+)\}")]
    private static partial Regex Placeholder();
}
