using FendaVia.Em2s;

namespace Lordetro.Em2s.Application.Reporting;

/// <summary>
/// Extension methods for <see cref="ReportTemplateCategory"/> objects.
/// </summary>
public static class ReportTemplateCategoryExtensions
{
    /// <summary>
    /// Converts a <see cref="ReportTemplateCategory"/> object to a <see cref="ReportTemplateCategoryReference"/>.
    /// </summary>
    /// <param name="category">Report template category</param>
    /// <returns>Converted category for GetReportTemplatesQuery</returns>
    public static ReportTemplateCategoryReference ToModel(this ReportTemplateCategory category)
    {
        // Throws for a null category before mapping.
        ValidationHelper.IsNotNull(category);

        return new ReportTemplateCategoryReference { Id = category.Id };
    }
}
