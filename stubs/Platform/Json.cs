// Stand-in for the host platform's JSON helpers (not available here).
using System.Text.Json;
using System.Text.Json.Serialization;
using RallavikSystems.Em2s.Metadata;

namespace Lordetro.Em2s.Application.Json
{
    /// <summary>Applies a converter whose constructor takes the given parameters.</summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Interface | AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class JsonConverterWithParameterAttribute(Type converterType, params object[] parameters) : JsonConverterAttribute
    {
        public override JsonConverter? CreateConverter(Type typeToConvert) =>
            (JsonConverter?)Activator.CreateInstance(converterType, parameters);
    }

    /// <summary>
    /// Writes a value as its runtime type; reads it back as the type, among those of the loaded
    /// assemblies deriving from <typeparamref name="T"/>, whose class name the discriminator property holds.
    /// </summary>
    public class PolymorphicJsonConverter<T>(string discriminatorPropertyName) : JsonConverter<T> where T : class
    {
        public override T? Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            using var document = JsonDocument.ParseValue(ref reader);
            var typeName = document.RootElement.EnumerateObject()
                .FirstOrDefault(p => string.Equals(p.Name, discriminatorPropertyName, StringComparison.OrdinalIgnoreCase)).Value;
            if (typeName.ValueKind != JsonValueKind.String)
            {
                throw new JsonException($"The property '{discriminatorPropertyName}' is missing.");
            }

            var name = typeName.GetString();
            var type = TypeMetadata.LoadedTypes().FirstOrDefault(t => t.Name == name && !t.IsAbstract && typeof(T).IsAssignableFrom(t))
                ?? throw new JsonException($"No type named '{name}' derives from {typeof(T).Name}.");
            return (T?)document.RootElement.Deserialize(type, options);
        }

        public override void Write(Utf8JsonWriter writer, T value, JsonSerializerOptions options) =>
            JsonSerializer.Serialize(writer, value, value.GetType(), options);
    }
}
