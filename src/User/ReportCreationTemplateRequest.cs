using RallavikSystems.Em2s.DataAnnotations;

namespace Lordetro.Em2s.Application.Reporting.User
{
    /// <summary>
    /// Defines a report template configurations for the content of a report.
    /// </summary>
    public class ReportCreationTemplateRequest
    {
        /// <summary>
        /// Gets the identifier of the template used to generate the report.
        /// </summary>
        [NotEmpty]
        public Guid TemplateId { get; init; }

        /// <summary>
        /// Gets a value indicating whether to export data samples, if there are too many data points for a time series,
        /// to a separate file and provide a link to it in the report.
        /// </summary>
        public bool DataInLine{ get; init; }
    }
}
