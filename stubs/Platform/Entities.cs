// Stand-in for the host platform's entity building block and entity store (not available here).
using System.Collections.Concurrent;
using Lordetro.Em2s.Application.BuildingBlocks.Entities;

namespace Lordetro.Em2s.Application.BuildingBlocks.Entities
{
    /// <summary>Base class of the platform's entities.</summary>
    public abstract class Entity
    {
        public Guid Id { get; init; } = Guid.NewGuid();

        public string Name { get; set; } = "";

        public string Description { get; set; } = "";

        /// <summary>A short code naming the entity.</summary>
        public string Mnemonic { get; set; } = "";

        public override string ToString() => Name;
    }
}

namespace RallavikSystems.Em2s.Execution
{
    /// <summary>Looks entities up by identifier.</summary>
    public interface IEntityStore
    {
        Entity? GetEntity(Guid id);

        T? GetEntity<T>(Guid id) where T : Entity;
    }

    /// <summary>In-memory entity store; the host seeds it with <see cref="AddEntity"/>.</summary>
    public class EntityStore : IEntityStore
    {
        private readonly ConcurrentDictionary<Guid, Entity> entities = new();

        public T AddEntity<T>(T entity) where T : Entity
        {
            entities[entity.Id] = entity;
            return entity;
        }

        public Entity? GetEntity(Guid id) => entities.TryGetValue(id, out var entity) ? entity : null;

        public T? GetEntity<T>(Guid id) where T : Entity => GetEntity(id) as T;
    }
}
