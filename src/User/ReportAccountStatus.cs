/*
 * Account status values, written to JSON as names through JsonStringEnumConverter.
 */
using System.Text.Json.Serialization;

namespace Lordetro.Em2s.Application.Reporting.User;

[JsonConverter(typeof(JsonStringEnumConverter))]
public enum ReportAccountStatus
{
    /// <summary>
    /// None is zero, so an unset status reads as None.
    /// </summary>
    None,
    Enabled,
    Disabled,
}
