using System.ComponentModel.DataAnnotations;

using RallavikSystems.Em2s.DataAnnotations;

namespace Lordetro.Em2s.Application.Reporting.User
{
    /// <summary>
    /// Provides the necessary information to create a new report instance.
    /// </summary>
    public class ReportCreationRequest
    {
        /// <summary>
        /// Gets the name of the report to create.
        /// </summary>
        [Required]
        public string Name { get; init; }

        /// <summary>
        /// Gets the identifier of the parent entity where the report will be created.
        /// </summary>
        [NotEmpty]
        public Guid ParentId { get; init; }

        /// <summary>
        /// Gets the period to use to generate the report.
        /// </summary>
        [Required]
        public ReportPeriod Period { get; init; }

        /// <summary>
        /// Gets the previous period, if any, that was used to generate the report.
        /// </summary>
        public TimeSpan? PreviousPeriod { get; init; }

        /// <summary>
        /// Gets the next period, if any, that was used to generate the report.
        /// </summary>
        public TimeSpan? NextPeriod { get; init; }

        /// <summary>
        /// Gets the identifier of the report type of the report to create.
        /// </summary>
        public string ReportTypeId { get; init; }

        /// <summary>
        /// Gets the contextual information containing the template configuration of the report's content.
        /// </summary>
        public ReportCreationTemplateRequest Template { get; init; }

        /// <summary>
        /// Gets the identifier of the related library template to use.
        /// </summary>
        public Guid? LibraryTemplateId { get; init; }

        /// <summary>
        /// Gets the language code used to generate the report.
        /// </summary>
        [Required]
        public string LanguageCode { get; init; }

        /// <summary>
        /// Gets the information of the collection of time series that will be used to generate the report.
        /// </summary>
        [Required]
        public ReportTimeSeriesCollectionCreationRequest TimeSeriesCollection { get; init; }

        /// <summary>
        /// Gets the description of the report that is to be created.
        /// </summary>
        public string Description { get; init; } = string.Empty;

        /// <summary>
        /// Gets a value indicating whether the report is an old school V1 report.
        /// </summary>
        public bool? IsCompatibleV1 { get; init; }
    }
}
