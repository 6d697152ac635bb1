/*
 * Builds a test service provider from in-memory configuration, with a temporary directory that
 * holds SMTP pickup mail and is removed on dispose. The configure callback runs after
 * AddReportingCore, so it can override the module's registrations before the provider is validated
 * and reporting authorization is configured.
 */
using Lordetro.Em2s.Application.Authorization;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.FeatureManagement;
using RallavikSystems.Em2s.Runtime;

namespace Lordetro.Em2s.Application.Reporting.Tests;

/// <summary>
/// Builds the container the way the platform does when it loads the module: host stand-ins,
/// feature management, then AddReportingCore and ConfigureReportingAuthorization.
/// </summary>
internal sealed class TestHost : IDisposable
{
    public TestHost(IDictionary<string, string?>? settings = null, Action<IServiceCollection>? configure = null)
    {
        // Each host gets its own temporary directory, so tests do not share mail output.
        this.OutputDirectory = Directory.CreateTempSubdirectory("reporting-tests-").FullName;
        var values = new Dictionary<string, string?>
        {
            ["Host:TimeZone"] = "UTC",
            ["Host:CurrentUser:Profile"] = PlatformProfiles.Manager,
            ["Host:Smtp:PickupDirectory"] = Path.Combine(this.OutputDirectory, "mail"),
        };
        // Caller settings replace defaults that have the same key, and a null value sets that key
        // to null instead of removing it.
        foreach (var (key, value) in settings ?? new Dictionary<string, string?>())
        {
            values[key] = value;
        }

        this.Configuration = new ConfigurationBuilder().AddInMemoryCollection(values).Build();
        var services = new ServiceCollection();
        services.AddLogging();
        services.AddSingleton<IConfiguration>(this.Configuration);
        services.AddFeatureManagement();
        services.AddPlatformStandIns(this.Configuration);
        services.AddHostServiceStandIns(this.Configuration);
        var context = new RuntimeInitializationContext(services, this.Configuration);
        context.AddReportingCore();
        configure?.Invoke(services);
        this.Services = services;
        // ValidateOnBuild makes building throw when a registered service's constructor
        // dependencies cannot be satisfied, so the failure does not wait until first resolve.
        this.Provider = services.BuildServiceProvider(new ServiceProviderOptions { ValidateOnBuild = true });
        this.Provider.GetRequiredService<IAuthorizationConfigurationContext>().ConfigureReportingAuthorization();
    }

    public IConfiguration Configuration { get; }

    public IServiceCollection Services { get; }

    public ServiceProvider Provider { get; }

    public string OutputDirectory { get; }

    public T Get<T>() where T : notnull => this.Provider.GetRequiredService<T>();

    public void Dispose()
    {
        // The provider is disposed before the directory is deleted recursively.
        this.Provider.Dispose();
        Directory.Delete(this.OutputDirectory, true);
    }
}
