using RallavikSystems.Em2s;

namespace Lordetro.Em2s.Application.Reporting.User
{
    /// <summary>
    /// Represents the definition of a period upon which a report will be calculated.
    /// </summary>
    public record ReportPeriod
    {
        /// <summary>
        /// Gets or sets the <see cref="ReportPeriodType">type</see> of the period.
        /// </summary>
        public ReportPeriodType PeriodType { get; set; }

        /// <summary>
        /// Gets or sets value representing the day of a week of the period.
        /// </summary>
        public WeeklyRecurringPeriodValue? WeeklyPeriodValue { get; set; }

        /// <summary>
        /// Gets or sets value representing the hour of a day of the period.
        /// </summary>
        public HourRecurringPeriodValue? HourPeriodValue { get; set; }

        /// <summary>
        /// Gets or sets value representing the minute of an hour of the period.
        /// </summary>
        public MinuteRecurringPeriodValue? MinutePeriodValue { get; set; }

        /// <summary>
        /// Gets or sets value representing the day of a month of the period.
        /// </summary>
        public MonthlyRecurringPeriodValue? MonthPeriodValue { get; set; }

        /// <summary>
        /// Gets or sets value representing the second of a minute of the period.
        /// </summary>
        public SecondRecurringPeriodValue? SecondPeriodValue { get; set; }

        /// <summary>
        /// Gets or sets the offset for a recurring period expressed as an enum value (one of <see cref="RecurringPeriodDayOffset"/>).
        /// This is used for monthly periods, where overlapping months can happen. 
        /// ex: A month of 30 days is overlapping into a month of 31 days when checking data availability, which is wrong.
        /// </summary>
        public RecurringPeriodDayOffset? DayOffset { get; set; }

        /// <summary>
        /// Gets or sets the weekly offset for the recurring period.
        /// </summary>
        public WeeklyDayOffset? WeeklyDayOffset { get; set; }

        /// <summary>
        /// Gets or sets value representing the month of a year of the period.
        /// </summary>
        public Month? Month { get; set; }

        /// <summary>
        /// Determines the time offset between the start date time provided and the actual component of the generated date time checking point.
        /// This is used in simulations for reports. i.e. someone simulating the report for an end of day period should receive data from the end of the day before,
        /// and not from the beginning of the day receiving the simulation.
        /// </summary>
        public TimeSpan? Offset { get; set; }
    }
}
