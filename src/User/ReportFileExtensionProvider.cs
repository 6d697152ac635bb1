/*
 * Maps between report file formats and file name extensions in both directions, using two fixed
 * dictionaries built in the constructor. TryGetFileFormat takes the text from the last dot of a
 * path onward and looks it up case-insensitively in the extension dictionary.
 */
namespace Lordetro.Em2s.Application.Reporting.User;

internal class ReportFileExtensionProvider : IReportFileExtensionProvider
{
    private readonly IDictionary<string, ReportFileFormat> extensionMappings;
    private readonly IDictionary<ReportFileFormat, string> fileFormatMappings;

    public ReportFileExtensionProvider()
    {
        fileFormatMappings = new Dictionary<ReportFileFormat, string>
                             {
                                 { ReportFileFormat.Excel, ".xlsx" },
                                 { ReportFileFormat.Excel97, ".xls" },
                                 { ReportFileFormat.None, string.Empty },
                                 { ReportFileFormat.Pdf, ".pdf" },
                                 { ReportFileFormat.ExcelMacroEnabled, ".xlsm" },
                                 { ReportFileFormat.CSV, ".csv" },
                                 { ReportFileFormat.LibreOffice, ".ods" },
                             };

        // Lookup ignores case, so '.PDF' and '.Pdf' both map to Pdf. TryGetFileFormat never
        // reaches the empty-string key, because GetExtension returns either null or a string that
        // starts with a dot.
        extensionMappings = new Dictionary<string, ReportFileFormat>(StringComparer.OrdinalIgnoreCase)
                            {
                                { ".xlsx", ReportFileFormat.Excel },
                                { ".xlsm", ReportFileFormat.ExcelMacroEnabled },
                                { ".xls", ReportFileFormat.Excel97 },
                                { string.Empty, ReportFileFormat.None },
                                { ".pdf", ReportFileFormat.Pdf },
                                { ".csv", ReportFileFormat.CSV },
                                { ".ods", ReportFileFormat.LibreOffice },
                            };
    }

    public bool TryGetFileFormat(string path, out ReportFileFormat fileFormat)
    {
        var extension = GetExtension(path);
        // A blank path or a path with no dot gives null here, which reports None and false.
        if (extension != null)
        {
            return extensionMappings.TryGetValue(extension, out fileFormat);
        }

        fileFormat = ReportFileFormat.None;
        return false;
    }

    private static string? GetExtension(string? path)
    {
        if (string.IsNullOrWhiteSpace(path))
        {
            return null;
        }

        // Everything from the last dot onward is kept, dot included: 'a.b.xlsx' gives '.xlsx',
        // while 'archive.' gives '.', which matches no entry.
        int startIndex = path.LastIndexOf('.');
        return startIndex < 0 ? null : path[startIndex..];
    }
}
