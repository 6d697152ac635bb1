// Stand-in for the host platform's entity templating module: entity template metadata, hierarchy queries and scalar data sources (not available here).
using System.Collections.Concurrent;
using System.Reflection;
using Lordetro.Em2s.Application.Hierarchy;
using Lordetro.Em2s.Application.TimeSeries;
using Lordetro.Em2s.Application.Web.API.Abstractions.TimeSeries;
using RallavikSystems.Em2s;
using RallavikSystems.Em2s.Hierarchies;
using RallavikSystems.Em2s.TimeSeries;

namespace Lordetro.Em2s.Application.Entities.Templating
{
    /// <summary>Marks a property of an entity as shown to templates (here every public property is).</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class EntityPropertyAttribute : Attribute
    {
        public EntityPropertyAttribute(bool required = false)
        {
        }
    }

    /// <summary>A public property of an entity type, read by name from templates.</summary>
    public class EntityProperty(PropertyInfo property)
    {
        public object? GetValue(object entity) => property.GetValue(entity);
    }

    /// <summary>The public readable properties of a type, by name (case ignored).</summary>
    public class EntityTemplateMetadata(Type type)
    {
        private readonly Dictionary<string, EntityProperty> properties = type
            .GetProperties(BindingFlags.Public | BindingFlags.Instance)
            .Where(p => p.CanRead && p.GetIndexParameters().Length == 0)
            .GroupBy(p => p.Name, StringComparer.OrdinalIgnoreCase)
            .ToDictionary(g => g.Key, g => new EntityProperty(g.First()), StringComparer.OrdinalIgnoreCase);

        public EntityProperty? GetProperty(string name) => properties.GetValueOrDefault(name);
    }

    public interface IEntityTemplateMetadataProvider
    {
        EntityTemplateMetadata GetEntityMetadata(Type type);
    }

    public class EntityTemplateMetadataProvider : IEntityTemplateMetadataProvider
    {
        private readonly ConcurrentDictionary<Type, EntityTemplateMetadata> cache = new();

        public EntityTemplateMetadata GetEntityMetadata(Type type) => cache.GetOrAdd(type, t => new EntityTemplateMetadata(t));
    }

    /// <summary>Queries of the workspace hierarchy made by templates.</summary>
    public interface IHierarchyTemplatingQueryService
    {
        Task<IReadOnlyCollection<EntityHierarchyNode>> GetChildrenAsync(EntityHierarchyNode node, string entityTypeName, string discriminator = "");

        Task<IReadOnlyCollection<EntityHierarchyNode>> GetDescendantsAsync(EntityHierarchyNode node, string entityTypeName, string discriminator = "");

        /// <summary>The data source of the scalar series named <paramref name="timeSeriesName"/> among the node's children; null if none.</summary>
        Task<ScalarDataSource?> GetScalarDataSourceAsync(EntityHierarchyNode node, string timeSeriesName);
    }

    /// <summary>
    /// Nodes match when their entity's type, or one of its base types, has the given name (short or
    /// full) and, when a discriminator is given, the node has that discriminator.
    /// </summary>
    public class HierarchyTemplatingQueryService(HierarchyStore hierarchies) : IHierarchyTemplatingQueryService
    {
        public Task<IReadOnlyCollection<EntityHierarchyNode>> GetChildrenAsync(EntityHierarchyNode node, string entityTypeName, string discriminator = "") =>
            Task.FromResult(Select(View(node)?.Children ?? [], entityTypeName, discriminator));

        public Task<IReadOnlyCollection<EntityHierarchyNode>> GetDescendantsAsync(EntityHierarchyNode node, string entityTypeName, string discriminator = "") =>
            Task.FromResult(Select(View(node)?.SelfAndDescendants().Skip(1) ?? [], entityTypeName, discriminator));

        public Task<ScalarDataSource?> GetScalarDataSourceAsync(EntityHierarchyNode node, string timeSeriesName)
        {
            var child = View(node)?.Children.FirstOrDefault(c => c.Node is EntityHierarchyNode { Entity: ScalarTimeSeries ts } && ts.Name == timeSeriesName);
            return Task.FromResult(child?.Node is EntityHierarchyNode { Entity: ScalarTimeSeries series } ? new ScalarDataSource(series, child.Path) : null);
        }

        private HierarchyNodeView? View(EntityHierarchyNode node) =>
            hierarchies.GetNode(new HierarchyDefinition(DefaultHierarchyDefinitions.WorkspaceHierarchy), node.Id);

        private static IReadOnlyCollection<EntityHierarchyNode> Select(IEnumerable<HierarchyNodeView> views, string entityTypeName, string discriminator) =>
            views.Select(v => v.Node)
                .OfType<EntityHierarchyNode>()
                .Where(n => (string.IsNullOrEmpty(discriminator) || n.Discriminator == discriminator) && IsOfType(n.Entity.GetType(), entityTypeName))
                .ToList();

        private static bool IsOfType(Type? type, string name) =>
            type is not null && (type.Name == name || type.FullName == name || IsOfType(type.BaseType, name));
    }
}

namespace Lordetro.Em2s.Application.TimeSeries
{
    public enum DataSamplesType { Measured, Forecast }

    /// <summary>Samples from StartTime to EndTime, both included, and the last one before StartTime (the value in force at the start).</summary>
    public class DataSourceIntervalQuery(DateTime startTime, DateTime endTime)
    {
        public DateTime StartTime { get; } = startTime;

        public DateTime EndTime { get; } = endTime;

        public DataSamplesType DataSamplesType { get; set; } = DataSamplesType.Measured;
    }

    /// <summary>The application time and entity node a data source is read for; the stand-in's data sources need neither.</summary>
    public sealed class DataSourceContext;

    public class DataSourceContextFactory
    {
        public DataSourceContext Create(DateTime applicationTime, Guid entityNodeId) => new();
    }

    public record TimeSeriesInformation(Guid Id, string Name, string Description, string Path, DisplayUnitInformation? DisplayUnit);

    public record DoubleDataSamplesRange(TimeSeriesInformation TimeSeriesInformation, FormattedDataSample<double>[] Data);

    /// <summary>Reads the samples of a scalar series (measured or forecast) for templates, in its display unit.</summary>
    public class ScalarDataSource(ScalarTimeSeries timeSeries, string path)
    {
        public Task<DoubleDataSamplesRange> GetDataAsync(DataSourceContext context, DataSourceIntervalQuery query)
        {
            var unit = timeSeries.Quantity?.DisplayConfiguration?.DisplayUnit ?? timeSeries.Quantity?.Unit;
            var information = new TimeSeriesInformation(timeSeries.Id, timeSeries.Name, timeSeries.Description, path,
                unit is null ? null : new DisplayUnitInformation(unit.Id, unit.Name, unit.Symbol));
            var samples = timeSeries.GetSamples(DateTime.MinValue, query.EndTime, query.DataSamplesType == DataSamplesType.Forecast);
            var data = samples.Skip(Math.Max(samples.Count(s => s.Time < query.StartTime) - 1, 0))
                .Select(s => new FormattedDataSample<double>(s) { Value = timeSeries.Quantity?.ConvertToAnotherUnit(unit, s.Value) ?? s.Value })
                .ToArray();
            return Task.FromResult(new DoubleDataSamplesRange(information, data));
        }
    }
}

namespace Lordetro.Em2s.Application.Web.API.Abstractions.TimeSeries
{
    /// <summary>A sample as served to clients, telling whether it is valid.</summary>
    public class FormattedDataSample<T> : DataSample<T>
    {
        public FormattedDataSample(DataSample<T> sample) : base(sample.Time, sample.Value, sample.Status, sample.Quality)
        {
            IsMissing = sample.IsMissing;
            RecordByStatus = sample.RecordByStatus;
            IsValid = ValidityStatusHelper.IsValid(ValidityStatusHelper.GetValidityStatus(sample));
        }

        public bool IsValid { get; }
    }
}
