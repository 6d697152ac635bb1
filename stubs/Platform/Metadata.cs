// Stand-in for the host platform's model metadata (not available here); built from reflection over the loaded assemblies.
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Reflection;
using System.Runtime.Serialization;

namespace RallavikSystems.Em2s.Metadata
{
    public interface IModelMetadata
    {
        TypeMetadata GetTypeMetadata(Type type);
    }

    /// <summary>
    /// A type's contract name ([DataContract] namespace and name when given, else its full name), its
    /// display name ([DisplayName] when given, else its name) and the types derived from it.
    /// </summary>
    public class TypeMetadata(Type clrType, IModelMetadata model)
    {
        public Type ClrType { get; } = clrType;

        public string DataContractFullName { get; } = clrType.GetCustomAttribute<DataContractAttribute>() is { } contract
            ? $"{contract.Namespace ?? clrType.Namespace}.{contract.Name ?? clrType.Name}"
            : clrType.FullName ?? clrType.Name;

        public LocalizableString DisplayName { get; } = LocalizableString.FromResource(() =>
            clrType.GetCustomAttribute<DisplayNameAttribute>()?.DisplayName ?? clrType.Name);

        /// <summary>Every type of the loaded assemblies that derives from or implements this one, at any depth.</summary>
        public IEnumerable<TypeMetadata> GetAllDerivedTypes() =>
            LoadedTypes().Where(t => t != ClrType && ClrType.IsAssignableFrom(t)).Select(model.GetTypeMetadata);

        /// <summary>The types of the loaded assemblies (those of an assembly that load, when some do not).</summary>
        internal static IEnumerable<Type> LoadedTypes() => AppDomain.CurrentDomain.GetAssemblies().SelectMany(assembly =>
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                return e.Types.OfType<Type>();
            }
        });
    }

    public class ModelMetadata : IModelMetadata
    {
        private readonly ConcurrentDictionary<Type, TypeMetadata> cache = new();

        public TypeMetadata GetTypeMetadata(Type type) => cache.GetOrAdd(type, t => new TypeMetadata(t, this));
    }
}
