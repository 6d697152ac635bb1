/*
 * Sets how much of a report a query returns; JSON carries the names Minimal and All.
 */
using System.Text.Json.Serialization;

namespace Lordetro.Em2s.Application.Reporting.User;

[JsonConverter(typeof(JsonStringEnumConverter))]
public enum ReportQueryExpandType
{
    /// <summary>
    /// Minimal is zero and is the value an unset field holds.
    /// </summary>
    Minimal,
    All
}
