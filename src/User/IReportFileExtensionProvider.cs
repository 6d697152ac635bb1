/*
 * Maps a file path to a ReportFileFormat, signalling success through the bool result.
 */
namespace Lordetro.Em2s.Application.Reporting.User;

public interface IReportFileExtensionProvider
{
    bool TryGetFileFormat(string path, out ReportFileFormat fileFormat);
}
