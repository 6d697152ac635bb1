namespace Lordetro.Em2s.Application.Reporting.Dynamic;

/// <summary>
/// A value a dynamic report template can walk into, property by property.
/// </summary>
public interface IDynamicReportObject
{
    /// <summary>
    /// Same as <see cref="GetValue"/>.
    /// </summary>
    IDynamicReportObject this[string propertyName] { get; }

    /// <summary>
    /// Returns the named property's value, or null when the property is unknown or has no value.
    /// </summary>
    IDynamicReportObject GetValue(string propertyName);
}
