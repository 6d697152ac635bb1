/*
 * Builds the data sources for one report run. It finds the factories that match the type of the
 * parameters' entity and awaits each factory in turn. It returns two parallel arrays, codes and
 * created objects, so index i in one belongs to index i in the other.
 */
namespace Lordetro.Em2s.Application.Reporting.Dynamic;

internal class DynamicReportDataSourceProvider
{
    private readonly DynamicReportDataSourceFactoryProvider dataSourceFactoryProvider;

    public DynamicReportDataSourceProvider(DynamicReportDataSourceFactoryProvider dataSourceFactoryProvider)
    {
        this.dataSourceFactoryProvider = dataSourceFactoryProvider;
    }

    public async Task<DynamicReportDataSources> GetDataSourcesAsync(
        DynamicReportGenerationParameters parameters,
        CancellationToken cancellationToken = default)
    {
        // When no entity node is set, the type is null. IsAssignableFrom then returns false for
        // every registration, so no data sources are produced.
        var entityType = parameters.EntityNode?.Entity.GetType();

        var factories = this.dataSourceFactoryProvider.GetDataSourceFactories(entityType!);

        var dataSources = new object[factories.Count];
        var dataSourcesCodes = new string[factories.Count];

        var i = 0;
        foreach (var factory in factories)
        {
            var dataSource = await factory.Instance.CreateAsync(parameters, cancellationToken);

            dataSourcesCodes[i] = factory.Code;
            dataSources[i] = dataSource;
            i++;
        }

        return new DynamicReportDataSources(dataSourcesCodes, dataSources);
    }

    internal record DynamicReportDataSources(string[] Codes, object[] Instances);
}
