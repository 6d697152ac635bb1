/*
 * Exposes any object to report templates by property name, using template metadata for its runtime
 * type that is looked up once, at construction. Each indexer or GetValue call wraps the property
 * value in a new wrapper that shares the same metadata provider, so nested property paths resolve
 * one step at a time, and formatting passes through to the wrapped value.
 */
namespace Lordetro.Em2s.Application.Reporting.Dynamic;

using System;
using RallavikSystems.Em2s;
using Lordetro.Em2s.Application.Entities.Templating;

public class DefaultDynamicReportObject : IDynamicReportObject, IFormattable
{
    private readonly IEntityTemplateMetadataProvider entityTemplateMetadataProvider;

    private readonly object value;
    private readonly EntityTemplateMetadata entityTemplateMetadata;

    public DefaultDynamicReportObject(object value, IEntityTemplateMetadataProvider entityTemplateMetadataProvider)
    {
        this.entityTemplateMetadataProvider = entityTemplateMetadataProvider;
        this.value = value;

        // A null value throws here, because GetType is called on it.
        var type = this.value.GetType();

        // Value types, strings and LocalizableString get no metadata, so every property lookup on
        // them returns null.
        if (!type.IsValueType && type != typeof(string) && type != typeof(LocalizableString))
        {
            entityTemplateMetadata = entityTemplateMetadataProvider.GetEntityMetadata(type);
        }
    }

    public IDynamicReportObject this[string propertyName] => GetValue(propertyName);

    /// <inheritdoc />
    public IDynamicReportObject GetValue(string propertyName)
    {
        var propertyMetadata = entityTemplateMetadata?.GetProperty(propertyName);
        if (propertyMetadata == null)
        {
            return null;
        }

        var propertyValue = propertyMetadata.GetValue(value);

        if (propertyValue == null)
        {
            return null;
        }

        return new DefaultDynamicReportObject(propertyValue, entityTemplateMetadataProvider);
    }

    public string ToString(string format, IFormatProvider formatProvider)
    {
        if (value is IFormattable fmt)
        {
            return fmt.ToString(format, formatProvider);
        }

        return ToString();
    }

    public override string ToString()
    {
        return value?.ToString();
    }
}
