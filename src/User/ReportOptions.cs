namespace Lordetro.Em2s.Application.Reporting.User
{
    /// <summary>
    /// Bound from the configuration section named by Key; User is never null unless configuration
    /// sets it so.
    /// </summary>
    public class ReportOptions
    {
        /// <summary>
        /// Gets the configuration key under which the configuration appears.
        /// </summary>
        public const string Key = "Em2s:ReportOptions";

        /// <summary>
        /// Gets or sets the options relevant to the user facing reports.
        /// </summary>
        public UserReportOptions User { get; set; } = new UserReportOptions();
    }
}
