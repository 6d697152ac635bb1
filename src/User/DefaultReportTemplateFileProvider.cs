/*
 * Builds an in-memory XLSX workbook once per instance and hands it out as the default report
 * template file. The workbook has a single worksheet whose name comes from the report constants.
 * The bytes are produced in the constructor. Each call to GetDefaultTemplateFile returns a new
 * file object that shares that same byte array and carries an empty template id.
 */
using System;
using System.IO;
using Aspose.Cells;

namespace Lordetro.Em2s.Application.Reporting.User;
internal class DefaultReportTemplateFileProvider
        : IDefaultReportTemplateFileProvider
{
    private readonly byte[] defaultTemplateFileContent;

    public DefaultReportTemplateFileProvider()
    {
        var workbook = new Workbook();
        // Removes the sheets a new workbook starts with, so the data sheet is the only one.
        workbook.Worksheets.Clear();
        workbook.Worksheets.Add(ReportConstants.Worksheet.Names.DataWorksheetName);
        using (MemoryStream memory = new())
        {
            workbook.Save(memory, SaveFormat.Xlsx);
            // The saved bytes are copied out before the stream is disposed at the end of the using
            // block.
            defaultTemplateFileContent = memory.ToArray();
        }
    }

    public ReportTemplateFile GetDefaultTemplateFile() => new()
                                                          {
                                                              Content = defaultTemplateFileContent,
                                                              FileFormat = ReportTemplateFormat.Excel,
                                                              FileName = ReportConstants.DefaultReportTemplateFileName,
                                                              TemplateId = Guid.Empty
                                                          };
}

internal interface IAsposeSaveFormatProvider
{
    /// <summary>
    /// Try-pattern lookup that reports whether a save format is known for the given sub-path.
    /// </summary>
    bool TryGetSaveFormat(string subPath, out Aspose.Cells.SaveFormat saveFormat);
}

public interface IDefaultReportTemplateFileProvider
{
    ReportTemplateFile GetDefaultTemplateFile();
}
