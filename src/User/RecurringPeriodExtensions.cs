/*
 * Converts a stored report period into the matching RecurringPeriod object, filling each unset
 * setting with a fixed default.
 */
using System.Diagnostics.CodeAnalysis;
using RallavikSystems.Em2s;

namespace Lordetro.Em2s.Application.Reporting.User;

[ExcludeFromCodeCoverage]
public static class RecurringPeriodExtensions
{
    #region Methods

    public static RecurringPeriod ToRecurringPeriod(this ReportPeriod reportPeriod)
    {
        ValidationHelper.IsNotNull(reportPeriod, nameof(reportPeriod));

        // Defaults are 30 for seconds and minutes, one hour, one week starting Monday, day one of
        // one month, January for yearly, and a zero time offset.
        switch (reportPeriod.PeriodType)
        {
            case ReportPeriodType.Second:
                return new SecondRecurringPeriod(reportPeriod.SecondPeriodValue ?? SecondRecurringPeriodValue.Thirty);

            case ReportPeriodType.Minute:
                // Only the seconds component of Offset is used, so an offset of 00:01:30 becomes
                // 30; the other types take the whole TimeSpan.
                var offsetSeconds = reportPeriod.Offset?.Seconds ?? 0;
                return new MinuteRecurringPeriod(reportPeriod.MinutePeriodValue ?? MinuteRecurringPeriodValue.Thirty, offsetSeconds);

            case ReportPeriodType.Hour:
                return new HourRecurringPeriod(reportPeriod.HourPeriodValue ?? HourRecurringPeriodValue.One, reportPeriod.Offset ?? TimeSpan.Zero);

            case ReportPeriodType.Day:
                return new DailyRecurringPeriod(reportPeriod.Offset ?? TimeSpan.Zero);

            case ReportPeriodType.Week:
                return new WeeklyRecurringPeriod(reportPeriod.WeeklyPeriodValue ?? WeeklyRecurringPeriodValue.One, reportPeriod.WeeklyDayOffset ?? WeeklyDayOffset.Monday, reportPeriod.Offset ?? TimeSpan.Zero);

            case ReportPeriodType.Month:
                return new MonthlyRecurringPeriod(reportPeriod.MonthPeriodValue ?? MonthlyRecurringPeriodValue.One, reportPeriod.DayOffset ?? RecurringPeriodDayOffset.One, reportPeriod.Offset ?? TimeSpan.Zero);

            case ReportPeriodType.Year:
                return new YearlyRecurringPeriod(reportPeriod.Month ?? Month.January, reportPeriod.DayOffset ?? RecurringPeriodDayOffset.One, reportPeriod.Offset ?? TimeSpan.Zero);

            // Any PeriodType outside these seven cases throws.
            default:
                throw new ArgumentOutOfRangeException($"Invalid period type '{reportPeriod.PeriodType}'");
        }
    }

    #endregion
}
