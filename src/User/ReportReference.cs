namespace Lordetro.Em2s.Application.Reporting.User
{
    /// <summary>
    /// The report reference.
    /// </summary>
    public class ReportReference
    {
        /// <summary>
        /// Gets or sets the report identifier. This is sometimes called Linked As.
        /// </summary>
        public Guid Id { get; set; }
    }
}
