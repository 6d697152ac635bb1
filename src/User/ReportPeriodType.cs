using System.Text.Json.Serialization;

namespace Lordetro.Em2s.Application.Reporting.User;

/// <summary>
/// The report period types.
/// </summary>
[JsonConverter(typeof(JsonStringEnumConverter))]
public enum ReportPeriodType : byte
{
    /// <summary>
    /// <see cref="global::System.DateTime.Year"/>.
    /// </summary>
    Year,

    /// <summary>
    /// <see cref="global::System.DateTime.Month"/>.
    /// </summary>
    Month,

    /// <summary>
    /// Week.
    /// </summary>
    Week,

    /// <summary>
    /// <see cref="global::System.DateTime.Day"/>.
    /// </summary>
    Day,

    /// <summary>
    /// <see cref="global::System.DateTime.Hour"/>.
    /// </summary>
    Hour,

    /// <summary>
    /// <see cref="global::System.DateTime.Minute"/>.
    /// </summary>
    Minute,

    /// <summary>
    /// <see cref="global::System.DateTime.Second"/>.
    /// </summary>
    Second
}
