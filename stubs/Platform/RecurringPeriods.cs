// Stand-in for the host platform's recurring periods (not available here).
namespace RallavikSystems.Em2s
{
    // A period value is its number (of seconds, minutes, hours, weeks, months, or the day of the month,
    // the month of the year, the day of the week from Monday = 0); the values named are the defaults the module uses.
    public enum SecondRecurringPeriodValue { Thirty = 30 }

    public enum MinuteRecurringPeriodValue { Thirty = 30 }

    public enum HourRecurringPeriodValue { One = 1 }

    public enum WeeklyRecurringPeriodValue { One = 1 }

    public enum MonthlyRecurringPeriodValue { One = 1 }

    public enum WeeklyDayOffset { Monday }

    public enum Month { January = 1 }

    /// <summary>Day of the month; a day past the end of a shorter month falls on its last day.</summary>
    public enum RecurringPeriodDayOffset { One = 1 }

    /// <summary>
    /// A schedule of boundaries laid in a time zone's local time. Times in and out are UTC.
    /// Each kind numbers its boundaries: <see cref="Boundary"/> gives boundary i as local wall-clock
    /// time, <see cref="ApproximateIndex"/> an index near a local time.
    /// </summary>
    public abstract class RecurringPeriod
    {
        /// <summary>The first boundary strictly after <paramref name="time"/>.</summary>
        public DateTime GetNext(DateTime time, TimeZoneInfo timeZone)
        {
            var utc = ToUtc(time);
            var i = IndexAtOrBefore(TimeZoneInfo.ConvertTimeFromUtc(utc, timeZone));
            while (LocalToUtc(Boundary(i), timeZone) <= utc) i++;
            return LocalToUtc(Boundary(i), timeZone);
        }

        /// <summary>The last boundary strictly before <paramref name="time"/>.</summary>
        public DateTime GetPrevious(DateTime time, TimeZoneInfo timeZone)
        {
            var utc = ToUtc(time);
            var i = IndexAtOrBefore(TimeZoneInfo.ConvertTimeFromUtc(utc, timeZone));
            while (LocalToUtc(Boundary(i), timeZone) >= utc) i--;
            return LocalToUtc(Boundary(i), timeZone);
        }

        protected abstract DateTime Boundary(long index);

        protected abstract long ApproximateIndex(DateTime local);

        private long IndexAtOrBefore(DateTime local)
        {
            var i = ApproximateIndex(local);
            while (Boundary(i) > local) i--;
            while (Boundary(i + 1) <= local) i++;
            return i;
        }

        private static DateTime ToUtc(DateTime time) => time.Kind == DateTimeKind.Local ? time.ToUniversalTime() : DateTime.SpecifyKind(time, DateTimeKind.Utc);

        // A local time skipped by a clock change lands just after the change; a repeated one takes the standard offset.
        private static DateTime LocalToUtc(DateTime local, TimeZoneInfo timeZone) =>
            DateTime.SpecifyKind(local - timeZone.GetUtcOffset(DateTime.SpecifyKind(local, DateTimeKind.Unspecified)), DateTimeKind.Utc);

        protected static DateTime DayOfMonth(int year, int month, RecurringPeriodDayOffset day) =>
            new DateTime(year, month, Math.Min((int)day, DateTime.DaysInMonth(year, month)));
    }

    /// <summary>Boundaries a fixed step apart, counted from 0001-01-01 local time and shifted.</summary>
    public abstract class FixedStepRecurringPeriod(long step, long shift) : RecurringPeriod
    {
        protected override DateTime Boundary(long index) => new(index * step + shift);
        protected override long ApproximateIndex(DateTime local) => local.Ticks / step;
    }

    /// <summary>Every N seconds, aligned on the minute.</summary>
    public class SecondRecurringPeriod(SecondRecurringPeriodValue value) : FixedStepRecurringPeriod((int)value * TimeSpan.TicksPerSecond, 0);

    /// <summary>Every N minutes, aligned on the hour, shifted by a number of seconds.</summary>
    public class MinuteRecurringPeriod(MinuteRecurringPeriodValue value, int offsetSeconds)
        : FixedStepRecurringPeriod((int)value * TimeSpan.TicksPerMinute, offsetSeconds * TimeSpan.TicksPerSecond);

    /// <summary>Every N hours, aligned on the day, shifted by an offset.</summary>
    public class HourRecurringPeriod(HourRecurringPeriodValue value, TimeSpan offset) : FixedStepRecurringPeriod((int)value * TimeSpan.TicksPerHour, offset.Ticks);

    /// <summary>Every day at midnight plus an offset.</summary>
    public class DailyRecurringPeriod(TimeSpan offset) : FixedStepRecurringPeriod(TimeSpan.TicksPerDay, offset.Ticks);

    /// <summary>Every N weeks on a day of the week plus an offset (weeks counted from 0001-01-01, a Monday).</summary>
    public class WeeklyRecurringPeriod(WeeklyRecurringPeriodValue value, WeeklyDayOffset day, TimeSpan offset)
        : FixedStepRecurringPeriod(7 * (int)value * TimeSpan.TicksPerDay, (int)day * TimeSpan.TicksPerDay + offset.Ticks);

    /// <summary>Every N months (counted from January) on a day of the month plus an offset.</summary>
    public class MonthlyRecurringPeriod(MonthlyRecurringPeriodValue value, RecurringPeriodDayOffset day, TimeSpan offset) : RecurringPeriod
    {
        protected override DateTime Boundary(long index)
        {
            var month = index * (int)value;
            return DayOfMonth((int)(month / 12) + 1, (int)(month % 12) + 1, day) + offset;
        }

        protected override long ApproximateIndex(DateTime local) => ((local.Year - 1) * 12L + local.Month - 1) / (int)value;
    }

    /// <summary>Every year on a month and day plus an offset.</summary>
    public class YearlyRecurringPeriod(Month month, RecurringPeriodDayOffset day, TimeSpan offset) : RecurringPeriod
    {
        protected override DateTime Boundary(long index) => DayOfMonth((int)index + 1, (int)month, day) + offset;
        protected override long ApproximateIndex(DateTime local) => local.Year - 1;
    }
}
