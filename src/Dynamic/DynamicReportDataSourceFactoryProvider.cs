/*
 * Finds, for a given entity type, every configured report data source factory whose registered
 * entity type fits it, and takes each factory instance from the service container. The
 * registrations come from options read once in the constructor, and each match is returned paired
 * with its registration code.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;

namespace Lordetro.Em2s.Application.Reporting.Dynamic;

internal class DynamicReportDataSourceFactoryProvider
{
    private readonly IServiceProvider serviceProvider;
    private readonly DynamicReportDataSourceFactoryOptions options;

    public DynamicReportDataSourceFactoryProvider(
        IOptions<DynamicReportDataSourceFactoryOptions> options,
        IServiceProvider serviceProvider)
    {
        this.serviceProvider = serviceProvider;
        this.options = options.Value;
    }

    public IReadOnlyCollection<DynamicReportDataSourceFactoryHolder> GetDataSourceFactories(Type entityType)
    {
        var result = new List<DynamicReportDataSourceFactoryHolder>();

        foreach (var (code, registration) in this.options.Registrations)
        {
            // IsAssignableFrom lets a registration for a base type or interface also match any
            // derived entity type.
            if (!registration.EntityType.IsAssignableFrom(entityType))
            {
                continue;
            }

            var factory = this.serviceProvider.GetRequiredService(registration.FactoryType) as IDynamicReportDataSourceFactory;

            result.Add(new DynamicReportDataSourceFactoryHolder(code, factory!));
        }

        return result;
    }

    internal record DynamicReportDataSourceFactoryHolder(string Code, IDynamicReportDataSourceFactory Instance);
}
