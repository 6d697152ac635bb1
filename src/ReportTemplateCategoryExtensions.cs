using RallavikSystems.Em2s;

namespace Lordetro.Em2s.Application.Reporting;

/// <summary>
/// Extension methods for <see cref="ReportTemplateLibraryCategory"/> objects.
/// </summary>
public static class ReportTemplateCategoryExtensions
{
    /// <summary>
    /// Converts a <see cref="ReportTemplateLibraryCategory"/> object to a <see cref="ReportTemplateCategoryReference"/>.
    /// </summary>
    /// <param name="category">Report template category</param>
    /// <returns>Converted category for GetReportTemplatesQuery</returns>
    public static ReportTemplateCategoryReference ToModel(this ReportTemplateLibraryCategory category)
    {
        // Throws for a null category before mapping.
        ValidationHelper.IsNotNull(category);

        return new ReportTemplateCategoryReference { Id = category.CategoryId };
    }
}
