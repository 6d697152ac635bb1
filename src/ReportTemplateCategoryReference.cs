using System;

namespace Lordetro.Em2s.Application.Reporting;
/// <summary>
/// Defines a class which can be used to reference a category for the report template within an API model.
/// </summary>
public class ReportTemplateCategoryReference
{
    /// <summary>
    /// Gets or sets the report template category identifier.
    /// </summary>
    public Guid Id { get; set; }
}
