/*
 * Maps report template formats to file extensions and back, using two fixed dictionaries filled in
 * the constructor. Lookups from a path take the text from the last dot onward and compare it
 * without regard to case. Lookups from a format compare enum values.
 */
using System;
using System.Collections.Generic;

namespace Lordetro.Em2s.Application.Reporting;
internal class ReportTemplateFileExtensionProvider
        : IReportTemplateFileExtensionProvider
{
    private readonly IDictionary<string, ReportTemplateFormat> extensionMappings;

    private readonly IDictionary<ReportTemplateFormat, string> fileFormatMappings;

    public ReportTemplateFileExtensionProvider()
    {
        fileFormatMappings = new Dictionary<ReportTemplateFormat, string>
                             {
                                 { ReportTemplateFormat.Excel, ".xlsx" },
                                 { ReportTemplateFormat.Excel97, ".xls" },
                                 { ReportTemplateFormat.None, string.Empty },
                                 { ReportTemplateFormat.ExcelMacroEnabled, ".xlsm" },
                                 { ReportTemplateFormat.LibreOffice, ".ods" }
                             };
        // Ordinal and case-insensitive, so ".XLSX" and ".xlsx" both give Excel.
        extensionMappings = new Dictionary<string, ReportTemplateFormat>(StringComparer.OrdinalIgnoreCase)
                            {
                                { ".xlsx", ReportTemplateFormat.Excel },
                                { ".xlsm", ReportTemplateFormat.ExcelMacroEnabled },
                                { ".xls", ReportTemplateFormat.Excel97 },
                                { string.Empty, ReportTemplateFormat.None },
                                { ".ods", ReportTemplateFormat.LibreOffice }
                            };
    }


    /// <summary>
    /// None succeeds with an empty string. A format missing from the table returns false with a
    /// null extension.
    /// </summary>
    public bool TryGetFileExtension(ReportTemplateFormat fileFormat, out string extension)
    {
        return fileFormatMappings.TryGetValue(fileFormat, out extension);
    }

    public bool TryGetFileFormat(string path, out ReportTemplateFormat fileFormat)
    {
        // A null, blank or dot-free path has no extension and falls through to None with false.
        var extension = GetExtension(path);
        if (extension != null)
        {
            return extensionMappings.TryGetValue(extension, out fileFormat);
        }
        fileFormat = ReportTemplateFormat.None;
        return false;
    }

    private static string GetExtension(string path)
    {
        if (string.IsNullOrWhiteSpace(path))
        {
            return null;
        }
        // The substring keeps the dot, so "report.v2.xlsm" yields ".xlsm". A dot in a folder name,
        // as in "my.dir/report", yields ".dir/report", which matches nothing and returns false.
        var lastDotIndex = path.LastIndexOf('.');
        if (lastDotIndex >= 0)
        {
            return path.Substring(lastDotIndex);
        }
        return null;
    }
}
