/*
 * Two-way, try-style lookup between report template formats and file extensions.
 */
namespace Lordetro.Em2s.Application.Reporting;
internal interface IReportTemplateFileExtensionProvider
{
    bool TryGetFileExtension(ReportTemplateFormat fileFormat, out string extension);

    bool TryGetFileFormat(string path, out ReportTemplateFormat fileFormat);
}
