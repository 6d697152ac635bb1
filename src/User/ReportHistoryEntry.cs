namespace Lordetro.Em2s.Application.Reporting.User
{
    /// <summary>
    /// The entity that represents a report's history entry.
    /// </summary>
    public class ReportHistoryEntry
    {
        /// <summary>
        /// Gets or sets the logical starting date of the period the report represents.
        /// </summary>
        public DateTime FromDate { get; set; }

        /// <summary>
        /// Gets or sets the logical ending date of the period the report represents.
        /// </summary>
        public DateTime ToDate { get; set; }

        /// <summary>
        /// Gets or sets the user-friendly description of the report.
        /// </summary>
        public string Title { get; set; }
    }
}
