// Stand-in for the host platform's site description and service registrations (not available here).
using Lordetro.Em2s.Application.Authorization;
using Lordetro.Em2s.Application.Notification.Template;
using Lordetro.Em2s.Application.Web.API.Abstractions.Menu;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using RallavikSystems.Em2s.Authorization;
using RallavikSystems.Em2s.Net.Mail;
using RallavikSystems.Em2s.Resource;

namespace RallavikSystems.Em2s;

/// <summary>The application the host runs, as set under "Host:SiteApplication".</summary>
public sealed class SiteApplication
{
    public string? Name { get; init; }
}

public static class HostServiceCollectionExtensions
{
    /// <summary>Registers a menu provider, so the host's menu collects its items.</summary>
    public static void RegisterMenuProvider<TProvider>(this IServiceCollection services)
        where TProvider : class, IMenuProvider
    {
        services.AddTransient<IMenuProvider, TProvider>();
    }

    /// <summary>Registers the stand-ins of the host's services, reading the host settings from <paramref name="configuration"/>.</summary>
    public static IServiceCollection AddHostServiceStandIns(this IServiceCollection services, IConfiguration configuration)
    {
        var authorization = new ProfileAuthorization(configuration);
        services.AddSingleton<IAuthorizationConfigurationContext>(authorization);
        services.AddSingleton<IAuthorizationChecker>(authorization);
        services.AddSingleton<IAuthorizationManager, AuthorizationManager>();
        services.AddSingleton<IResourceLocalizationProvider, ResourceLocalizationProvider>();
        services.AddSingleton(_ => new SiteApplication { Name = configuration["Host:SiteApplication:Name"] });
        services.AddSingleton<INotificationTemplateRenderer>(new ConfigurationNotificationTemplateRenderer(configuration));
        services.AddSingleton<IUserManagementService>(new ConfigurationUserManagementService(configuration));
        services.AddSingleton<ISmtpService>(new PickupDirectorySmtpService(configuration));
        return services;
    }
}
