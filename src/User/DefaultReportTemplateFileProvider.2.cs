namespace Lordetro.Em2s.Application.Reporting.User;

internal interface IAsposeSaveFormatProvider
{
    /// <summary>
    /// Maps a path to an Aspose.Cells SaveFormat; returns false when there is no match.
    /// </summary>
    bool TryGetSaveFormat(string subPath, out Aspose.Cells.SaveFormat saveFormat);
}

public interface IDefaultReportTemplateFileProvider
{
    ReportTemplateFile GetDefaultTemplateFile();
}
