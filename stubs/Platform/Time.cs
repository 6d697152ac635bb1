// Stand-in for the host platform's time service and interval types (not available here).
using System.Globalization;
using Microsoft.Extensions.Configuration;

namespace RallavikSystems.Em2s
{
    /// <summary>The platform's clock and time zone.</summary>
    public interface ITimeService
    {
        TimeZoneInfo TimeZone { get; }

        DateTime GetCurrentUtcTime();

        DateTime ConvertTimeToLocal(DateTime utc);
    }

    /// <summary>
    /// Time zone from the host setting "Host:TimeZone" (default UTC); "now" from "Host:Now" when the
    /// host fixes it (read as UTC), else the real clock.
    /// </summary>
    public class TimeService : ITimeService
    {
        private readonly IConfiguration configuration;

        public TimeService(IConfiguration configuration)
        {
            this.configuration = configuration;
            var zoneId = configuration["Host:TimeZone"];
            TimeZone = string.IsNullOrWhiteSpace(zoneId) ? TimeZoneInfo.Utc : TimeZoneInfo.FindSystemTimeZoneById(zoneId);
        }

        public TimeZoneInfo TimeZone { get; }

        public DateTime GetCurrentUtcTime()
        {
            var now = configuration["Host:Now"];
            return string.IsNullOrWhiteSpace(now)
                ? DateTime.UtcNow
                : DateTime.Parse(now, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal);
        }

        public DateTime ConvertTimeToLocal(DateTime utc) => TimeZoneInfo.ConvertTimeFromUtc(DateTime.SpecifyKind(utc, DateTimeKind.Utc), TimeZone);
    }

    public static class DateTimeExtensions
    {
        /// <summary>The ISO 8601 (round-trip) text of a time.</summary>
        public static string ToStringIso8601Format(this DateTime time) => time.ToString("O", CultureInfo.InvariantCulture);
    }

    /// <summary>An interval of time from Start to End.</summary>
    public record IntervalTime(DateTime Start, DateTime End);

    /// <summary>An interval of time with both ends known.</summary>
    public record FiniteIntervalTime(DateTime Start, DateTime End) : IntervalTime(Start, End);
}
