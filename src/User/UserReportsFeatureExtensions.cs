using Microsoft.Extensions.DependencyInjection;
using RallavikSystems.Em2s.Runtime;

namespace Lordetro.Em2s.Application.Reporting.User;

/// <summary>
/// The user reports feature of the runtime: where the report data source types and their content
/// providers are registered.
/// </summary>
public static class UserReportsFeatureExtensions
{
    public static RuntimeFeatures UserReports(this RuntimeFeatures features, Action<UserReportsFeatureOptions> configure)
    {
        configure(new UserReportsFeatureOptions(features.Services));

        return features;
    }
}

/// <summary>
/// Registers report data sources with the content provider that serves them.
/// </summary>
public sealed class UserReportsFeatureOptions
{
    private readonly IServiceCollection services;

    internal UserReportsFeatureOptions(IServiceCollection services)
    {
        this.services = services;
    }

    /// <summary>
    /// Registers TProvider as ReportDataSourceContentProvider&lt;TSource&gt;, the service the report
    /// data source manager resolves for a data source of type TSource, and keeps the registration,
    /// identified by the data source type's full name, in the container.
    /// </summary>
    public UserReportsFeatureOptions RegisterReportDataSource<TSource, TProvider>()
        where TSource : ReportDataSource
        where TProvider : ReportDataSourceContentProvider<TSource>
    {
        _ = this.services.AddTransient<ReportDataSourceContentProvider<TSource>, TProvider>();
        _ = this.services.AddSingleton(new ReportContentProviderRegistration(typeof(TSource).FullName!, typeof(TProvider)));

        return this;
    }
}
