/*
 * Holds logging name constants and an ILogger extension that opens a scope carrying the caller's
 * properties plus a new Guid stored under "<name>.Scope".
 */
using Microsoft.Extensions.Logging;

namespace Lordetro.Em2s.Application.Reporting;

internal static class ReportingTracing
{
    public static class TraceNames
    {
        public static string Basic => "Em2s.Application";
        public static string Reporting => $"{Basic}.Reporting";
    }

    public static class Properties
    {
        public const string ReportId = "report_id";
    }   

    public static IDisposable BeginNamedScope(
        this ILogger logger,
        string name,
        params (string Key, object Value)[] properties)
    {
        // ToDictionary throws ArgumentException if two properties share a key.
        var state =
            properties
            .ToDictionary(p => p.Key, p => p.Value);

        state[$"{name}.Scope"] = Guid.NewGuid();

        return logger.BeginScope(state);
    }    
}
