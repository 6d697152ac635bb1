namespace Lordetro.Em2s.Application.Reporting.User
{
    /// <summary>
    /// The exception that is thrown when a report instance is not found.
    /// </summary>
    public sealed class ReportNotFoundException : ReportException
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ReportNotFoundException"/> class.
        /// </summary>
        public ReportNotFoundException() : base() { }
        /// <summary>
        /// Initializes a new instance of the <see cref="ReportNotFoundException"/> class.
        /// </summary>
        /// <param name="message">The message.</param>
        public ReportNotFoundException(string message) : base(message) { }
    }
}
