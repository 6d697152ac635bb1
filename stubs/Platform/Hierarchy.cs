// Stand-in for the host platform's hierarchy service, node views, node filters and the Hierarchy feature (not available here).
using Lordetro.Em2s.Application.BuildingBlocks.Entities;
using Lordetro.Em2s.Application.Hierarchy;
using Lordetro.Em2s.Application.Web.API.Hierarchy;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Options;
using RallavikSystems.Em2s.Execution;
using RallavikSystems.Em2s.Hierarchies;
using RallavikSystems.Em2s.Runtime;

namespace RallavikSystems.Em2s.Hierarchies
{
    /// <summary>A node of a hierarchy (a site, a folder...).</summary>
    public class HierarchyNode
    {
        public Guid Id { get; init; } = Guid.NewGuid();

        public string Name { get; init; } = "";

        /// <summary>An optional kind that tells apart nodes of the same entity type.</summary>
        public string Discriminator { get; init; } = "";
    }

    /// <summary>A node holding an entity; by default it takes the entity's id and name.</summary>
    public class EntityHierarchyNode : HierarchyNode
    {
        public EntityHierarchyNode(Entity entity)
        {
            Entity = entity;
            Id = entity.Id;
            Name = entity.Name;
        }

        public Entity Entity { get; }
    }

    public record HierarchyDefinition(string Name);

    /// <summary>Named values attached to a node when it is enriched for the current user.</summary>
    public class HierarchyNodeTags : Dictionary<string, object?> { }

    /// <summary>A node as seen in a hierarchy, with its subtree.</summary>
    public class HierarchyNodeView
    {
        internal HierarchyNodeView(HierarchyDefinition hierarchy, HierarchyNode node, string path, IReadOnlyList<HierarchyNodeView> children)
        {
            Hierarchy = hierarchy;
            Node = node;
            Path = path;
            Children = children;
            foreach (var child in children)
            {
                child.Parent = this;
            }
        }

        public HierarchyDefinition Hierarchy { get; }

        public HierarchyNode Node { get; }

        public IReadOnlyList<HierarchyNodeView> Children { get; }

        /// <summary>The parent within this view (null for the requested node).</summary>
        public HierarchyNodeView? Parent { get; private set; }

        /// <summary>The names from the hierarchy root down to this node, joined by backslashes.</summary>
        public string Path { get; }

        public HierarchyNodeTags Tags { get; } = new();

        /// <summary>This node or the node below it with the given id.</summary>
        public HierarchyNodeView? Find(Guid nodeId) => SelfAndDescendants().FirstOrDefault(v => v.Node.Id == nodeId);

        /// <summary>This node or the node below it holding the entity with the given id.</summary>
        public HierarchyNodeView? FindEntity(Guid entityId) =>
            SelfAndDescendants().FirstOrDefault(v => v.Node is EntityHierarchyNode { Entity: var e } && e.Id == entityId);

        internal IEnumerable<HierarchyNodeView> SelfAndDescendants() => Children.SelectMany(c => c.SelfAndDescendants()).Prepend(this);
    }

    /// <summary>What a caller of GetNode sees: every node; the view built for the requested node is handed to <see cref="Visit"/>.</summary>
    public interface IHierarchyView
    {
        void Visit(HierarchyNodeView view);
    }

    /// <summary>Sees every node and wants nothing more.</summary>
    public class FullHierarchyView : IHierarchyView
    {
        public void Visit(HierarchyNodeView view) { }
    }

    public interface IHierarchyService
    {
        HierarchyDefinition? GetDefinition(string hierarchyName);

        /// <summary>The view of a node and its subtree; null when the node is not in the hierarchy.</summary>
        HierarchyNodeView? GetNode(HierarchyDefinition definition, Guid nodeId, IHierarchyView? view = null);

        /// <summary>Runs the node filters registered for the view's hierarchy on its node, filling its tags.</summary>
        HierarchyNodeTags Enrich(HierarchyNodeView view);
    }

    /// <summary>
    /// In-memory hierarchies (Workspace and Navigation exist from the start); the host seeds nodes
    /// with <see cref="AddNode"/>, which also puts an entity node's entity in the entity store.
    /// </summary>
    public class HierarchyStore(EntityStore entityStore, System.IServiceProvider services, IOptions<HierarchyNodeFilterRegistrations> filters) : IHierarchyService
    {
        private readonly Dictionary<string, Tree> trees = new()
        {
            [DefaultHierarchyDefinitions.WorkspaceHierarchy] = new(new(DefaultHierarchyDefinitions.WorkspaceHierarchy)),
            [DefaultHierarchyDefinitions.NavigationHierarchy] = new(new(DefaultHierarchyDefinitions.NavigationHierarchy)),
        };

        public T AddNode<T>(string hierarchyName, T node, Guid? parentId = null) where T : HierarchyNode
        {
            lock (trees)
            {
                if (!trees.TryGetValue(hierarchyName, out var tree))
                {
                    trees[hierarchyName] = tree = new(new(hierarchyName));
                }

                tree.Nodes[node.Id] = node;
                tree.Parents[node.Id] = parentId;
                if (node is EntityHierarchyNode entityNode)
                {
                    entityStore.AddEntity(entityNode.Entity);
                }
            }

            return node;
        }

        public HierarchyDefinition? GetDefinition(string hierarchyName)
        {
            lock (trees)
            {
                return trees.TryGetValue(hierarchyName, out var tree) ? tree.Definition : null;
            }
        }

        public HierarchyNodeView? GetNode(HierarchyDefinition definition, Guid nodeId, IHierarchyView? view = null)
        {
            HierarchyNodeView? result;
            lock (trees)
            {
                result = trees.TryGetValue(definition.Name, out var tree) && tree.Nodes.TryGetValue(nodeId, out var node)
                    ? Build(tree, node, PathOf(tree, nodeId))
                    : null;
            }

            if (result is not null)
            {
                view?.Visit(result);
            }

            return result;
        }

        public HierarchyNodeTags Enrich(HierarchyNodeView view)
        {
            var context = new EnrichContext(view.Tags);
            foreach (var (_, filterType) in filters.Value.Filters.Where(f => f.HierarchyName == view.Hierarchy.Name))
            {
                ((IHierarchyNodeFilter)services.GetRequiredService(filterType)).Enrich(view.Node, context);
            }

            return view.Tags;
        }

        /// <summary>The names from the root down to the node, joined by backslashes.</summary>
        private static string PathOf(Tree tree, Guid nodeId)
        {
            var names = new List<string>();
            for (Guid? id = nodeId; id is { } current && tree.Nodes.TryGetValue(current, out var node); id = tree.Parents[current])
            {
                names.Insert(0, node.Name);
            }

            return string.Join("\\", names);
        }

        private static HierarchyNodeView Build(Tree tree, HierarchyNode node, string path) =>
            new(tree.Definition, node, path, tree.Parents.Where(p => p.Value == node.Id).Select(p => tree.Nodes[p.Key])
                .Select(child => Build(tree, child, path + "\\" + child.Name)).ToList());

        private sealed record Tree(HierarchyDefinition Definition)
        {
            public Dictionary<Guid, HierarchyNode> Nodes { get; } = new();

            public Dictionary<Guid, Guid?> Parents { get; } = new();
        }

        private sealed record EnrichContext(HierarchyNodeTags Tags) : IHierarchyNodeEnrichContext;
    }
}

namespace Lordetro.Em2s.Application.Hierarchy
{
    public static class DefaultHierarchyDefinitions
    {
        public const string WorkspaceHierarchy = "Workspace";

        public const string NavigationHierarchy = "Navigation";
    }

    /// <summary>The node filters registered per hierarchy name, in registration order.</summary>
    public class HierarchyNodeFilterRegistrations
    {
        internal List<(string HierarchyName, Type FilterType)> Filters { get; } = new();
    }

    public class HierarchyFeatureOptions(IServiceCollection services)
    {
        public HierarchyFeatureOptions RegisterWorkspaceHierarchyNodeFilter<T>() where T : class, IHierarchyNodeFilter =>
            Register<T>(DefaultHierarchyDefinitions.WorkspaceHierarchy);

        public HierarchyFeatureOptions RegisterNavigationHierarchyNodeFilter<T>() where T : class, IHierarchyNodeFilter =>
            Register<T>(DefaultHierarchyDefinitions.NavigationHierarchy);

        private HierarchyFeatureOptions Register<T>(string hierarchyName) where T : class, IHierarchyNodeFilter
        {
            services.TryAddTransient<T>();
            services.Configure<HierarchyNodeFilterRegistrations>(r => r.Filters.Add((hierarchyName, typeof(T))));
            return this;
        }
    }

    public static class HierarchyFeatureExtensions
    {
        public static RuntimeFeatures Hierarchy(this RuntimeFeatures features, Action<HierarchyFeatureOptions> configure)
        {
            configure(new HierarchyFeatureOptions(features.Services));
            return features;
        }
    }
}

namespace Lordetro.Em2s.Application.Web.API.Hierarchy
{
    public interface IHierarchyNodeEnrichContext
    {
        HierarchyNodeTags Tags { get; }
    }

    public interface IHierarchyNodeFilter
    {
        void Enrich(HierarchyNode node, IHierarchyNodeEnrichContext context);
    }

    /// <summary>A node filter that only sees nodes of type <typeparamref name="TNode"/>.</summary>
    public abstract class HierarchyNodeFilter<TNode> : IHierarchyNodeFilter where TNode : HierarchyNode
    {
        public void Enrich(HierarchyNode node, IHierarchyNodeEnrichContext context)
        {
            if (node is TNode typedNode)
            {
                OnEnrichNode(typedNode, context);
            }
        }

        protected abstract void OnEnrichNode(TNode node, IHierarchyNodeEnrichContext context);
    }

    /// <summary>Sees every node and hands on the ids of the parent node and all nodes below it.</summary>
    public class NodeHierarchyExtractor(Guid parentId, Action<IEnumerable<Guid>> extracted) : IHierarchyView
    {
        public void Visit(HierarchyNodeView view)
        {
            if (view.Find(parentId) is { } parent)
            {
                extracted(parent.SelfAndDescendants().Select(v => v.Node.Id).ToList());
            }
        }
    }
}

namespace Lordetro.Em2s.Application.Web.API.Abstractions.Hierarchy
{
    public class HierarchyNotFoundException : Exception
    {
        public HierarchyNotFoundException() : base("The hierarchy or the hierarchy node was not found.") { }
    }
}
