// Stand-in for the host platform's hierarchy node data sources and the DataSources feature (not available here).
using Lordetro.Em2s.Application.Hierarchy;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using RallavikSystems.Em2s.Hierarchies;
using RallavikSystems.Em2s.Runtime;

namespace Lordetro.Em2s.Application.Hierarchy
{
    /// <summary>What a hierarchy node offers to read data from (a module derives its own kinds).</summary>
    public abstract class DataSource { }

    /// <summary>A provider of hierarchy nodes' data sources, as the DataSources feature registers it (no host here asks it).</summary>
    public interface IDefaultHierarchyNodeDataSourceProvider { }

    /// <summary>Data source provider for nodes of type <typeparamref name="TNode"/>.</summary>
    public abstract class DataSourceProvider<TNode> : IDefaultHierarchyNodeDataSourceProvider where TNode : HierarchyNode
    {
        protected DataSource? GetDataSourceInternal(TNode node) => GetDataSource(node);

        protected abstract DataSource? GetDataSource(TNode? node);
    }
}

namespace Lordetro.Em2s.Application.DataSources
{
    public class DataSourcesFeatureOptions(IServiceCollection services)
    {
        /// <summary>Registers the provider giving the reporting data source of nodes of type <typeparamref name="TNode"/>.</summary>
        public DataSourcesFeatureOptions RegisterReportingDataSourceProvider<TNode, TProvider>()
            where TNode : HierarchyNode
            where TProvider : DataSourceProvider<TNode>
        {
            services.TryAddTransient<TProvider>();
            services.AddTransient<IDefaultHierarchyNodeDataSourceProvider>(sp => sp.GetRequiredService<TProvider>());
            return this;
        }
    }

    public static class DataSourcesFeatureExtensions
    {
        public static RuntimeFeatures DataSources(this RuntimeFeatures features, Action<DataSourcesFeatureOptions> configure)
        {
            configure(new DataSourcesFeatureOptions(features.Services));
            return features;
        }
    }
}
