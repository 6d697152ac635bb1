/*
 * Exposes the report's selected entity node, wrapped as a report entity, as a data source.
 */
namespace Lordetro.Em2s.Application.Reporting.Dynamic;

public class SelectedEntityDataSourceFactory : IDynamicReportDataSourceFactory
{
    private readonly IDynamicReportEntityFactory dynamicReportEntityFactory;

    public SelectedEntityDataSourceFactory(IDynamicReportEntityFactory dynamicReportEntityFactory)
    {
        this.dynamicReportEntityFactory = dynamicReportEntityFactory;
    }

    /// <summary>
    /// The cancellation token is not passed on; the task's result is whatever the entity factory
    /// builds for the node, typed as object.
    /// </summary>
    public async Task<object> CreateAsync(DynamicReportGenerationParameters parameters,
        CancellationToken cancellationToken = default)
    {
        return await dynamicReportEntityFactory.CreateAsync(parameters.EntityNode);
    }
}
