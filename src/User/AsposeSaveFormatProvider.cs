/*
 * Maps a file path's extension to an Aspose.Cells save format, so callers can choose the output
 * format from a file name.
 */
using System.Collections.Generic;
using AsposeSaveFormat = Aspose.Cells.SaveFormat;

namespace Lordetro.Em2s.Application.Reporting.User;

internal class AsposeSaveFormatProvider : IAsposeSaveFormatProvider
{
    #region Fields

    /// <summary>
    /// Keys include the leading dot and are compared case-insensitively, so ".XLSX" and ".xlsx"
    /// both resolve to Xlsx.
    /// </summary>
    private readonly IDictionary<string, AsposeSaveFormat> saveFormatMappings;

    #endregion

    #region Constructors

    public AsposeSaveFormatProvider()
    {
        saveFormatMappings = new Dictionary<string, AsposeSaveFormat>(StringComparer.OrdinalIgnoreCase)
        {
            [".xlsx"] = AsposeSaveFormat.Xlsx,
            [".xls"] = AsposeSaveFormat.Excel97To2003,
            [string.Empty] = AsposeSaveFormat.Auto,
            [".pdf"] = AsposeSaveFormat.Pdf,
            [".xlsm"] = AsposeSaveFormat.Xlsm,
            [".csv"] = AsposeSaveFormat.Csv,
            [".ods"] = AsposeSaveFormat.Ods
        };
    }

    #endregion

    #region Methods

    /// <summary>
    /// Returns false with Auto when the path is blank or has no dot, and false when the extension
    /// is not in the table; for example "out/report.PDF" yields Pdf.
    /// </summary>
    public bool TryGetSaveFormat(string path, out AsposeSaveFormat saveFormat)
    {
        string? extension = GetExtension(path);
        if (extension is null)
        {
            saveFormat = AsposeSaveFormat.Auto;
            return false;
        }

        return saveFormatMappings.TryGetValue(extension, out saveFormat);
    }

    private static string? GetExtension(string path)
    {
        if (string.IsNullOrWhiteSpace(path))
        {
            return null;
        }

        // Takes everything from the last dot, so "a.tar.xlsx" gives ".xlsx" and "report." gives
        // ".", which matches no entry.
        int index = path.LastIndexOf('.');
        return index >= 0
            ? path[index..]
            : null;
    }

    #endregion
}
