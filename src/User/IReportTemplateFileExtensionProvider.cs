/*
 * Converts between ReportTemplateFormat and file extensions in both directions. Each direction
 * signals success through its bool result.
 */
namespace Lordetro.Em2s.Application.Reporting.User;

public interface IReportTemplateFileExtensionProvider
{
    bool TryGetFileExtension(ReportTemplateFormat fileFormat, out string extension);

    bool TryGetFileFormat(string path, out ReportTemplateFormat fileFormat);
}
