/*
 * Turns the configured entity type filters into a cached table of concrete report entity types
 * keyed by data contract full name. The first call to either lookup builds the table once from
 * model metadata, and later calls reuse it.
 */
using Microsoft.Extensions.Options;
using RallavikSystems.Em2s.Metadata;

namespace Lordetro.Em2s.Application.Reporting.Dynamic;

internal class DynamicReportEntityTypeFilterService
{
    private readonly DynamicReportEntityTypeFilterOptions options;
    private readonly IModelMetadata modelMetadata;
    /// <summary>
    /// Null until the first lookup. After that it holds every concrete type found, keyed by code.
    /// </summary>
    private IDictionary<string, DynamicReportEntityType>? cache;

    public DynamicReportEntityTypeFilterService(
        IOptions<DynamicReportEntityTypeFilterOptions> options,
        IModelMetadata modelMetadata)
    {
        this.options = options.Value;
        this.modelMetadata = modelMetadata;
    }

    public IReadOnlyCollection<DynamicReportEntityType> GetEntityTypes()
    {
        this.WarmupCache();
        return this.cache!.Values.ToList();
    }

    public DynamicReportEntityType? GetEntityType(string dataContractFullName)
    {
        this.WarmupCache();
        this.cache!.TryGetValue(dataContractFullName, out var result);
        return result;
    }

    private void WarmupCache()
    {
        if (this.cache is not null)
        {
            return;
        }

        var entityTypes = this.options.EntityTypes
            .SelectMany(filter => this.Collect(filter.EntityType))
            .Select(typeMetadata => new DynamicReportEntityType
            {
                Code = typeMetadata.DataContractFullName,
                DisplayName = typeMetadata.DisplayName,
                ClrType = typeMetadata.ClrType
            })
            .ToList();

        Dictionary<string, DynamicReportEntityType> cache = new Dictionary<string, DynamicReportEntityType>();
        foreach (var dynamicReportEntityType in entityTypes)
        {
            // TryAdd keeps the first entry for a code. A type reached from two filters, for
            // example from its own filter and from a base type's filter, is listed once.
            cache.TryAdd(dynamicReportEntityType.Code, dynamicReportEntityType);
        }

        // The field is set only after the table is fully built.
        this.cache = cache;
    }

    /// <summary>
    /// Yields the filter type itself and each of its derived types. Abstract classes and interfaces
    /// are skipped, so only types that can be instantiated are listed.
    /// </summary>
    private IEnumerable<TypeMetadata> Collect(Type entityType)
    {
        var typeMetadata = this.modelMetadata.GetTypeMetadata(entityType);

        if (typeMetadata is TypeMetadata concreteTypeMetadata &&
            !concreteTypeMetadata.ClrType.IsAbstract && !concreteTypeMetadata.ClrType.IsInterface)
        {
            yield return concreteTypeMetadata;
        }

        foreach (var derivedTypeMetadata in typeMetadata.GetAllDerivedTypes())
        {
            if (derivedTypeMetadata is TypeMetadata concreteDerivedTypeMetadata &&
                !concreteDerivedTypeMetadata.ClrType.IsAbstract && !concreteDerivedTypeMetadata.ClrType.IsInterface)
            {
                yield return concreteDerivedTypeMetadata;
            }
        }
    }
}
