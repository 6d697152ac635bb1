/*
 * Outcome of a report rendering, written to JSON as names.
 */
using System.Text.Json.Serialization;

namespace Lordetro.Em2s.Application.Reporting.User;

[JsonConverter(typeof(JsonStringEnumConverter))]
public enum ReportRenderingStatus
{
    /// <summary>
    /// None is zero and is the value an unset status holds.
    /// </summary>
    None,
    Succeeded,
    Failed,
    Canceled
}
