namespace Lordetro.Em2s.Application.Reporting.Dynamic;

/// <summary>
/// The data source factories of dynamic report templates, by the code templates use, each with the
/// entity type (a base type matches its derived types) it serves and its factory type, resolved
/// from the service container.
/// </summary>
public class DynamicReportDataSourceFactoryOptions
{
    public IDictionary<string, (Type EntityType, Type FactoryType)> Registrations { get; } = new Dictionary<string, (Type EntityType, Type FactoryType)>();
}
