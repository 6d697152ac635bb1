namespace Lordetro.Em2s.Application.Reporting.Dynamic;

/// <summary>
/// Builds one data source of a dynamic report template; the template reaches it under the code it
/// is registered with in <see cref="DynamicReportDataSourceFactoryOptions"/>.
/// </summary>
public interface IDynamicReportDataSourceFactory
{
    Task<object> CreateAsync(DynamicReportGenerationParameters parameters, CancellationToken cancellationToken = default);
}
