/*
 * Sets how report listings recurse; JSON carries the names ParentFirst and All.
 */
using System.Text.Json.Serialization;

namespace Lordetro.Em2s.Application.Reporting.User;

[JsonConverter(typeof(JsonStringEnumConverter))]
public enum ReportQueryRecursionOption
{
    /// <summary>
    /// ParentFirst is zero and is the value an unset field holds.
    /// </summary>
    ParentFirst,
    All
}
