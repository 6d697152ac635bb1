using System.Text.Json.Serialization;

namespace Lordetro.Em2s.Application.Reporting.User;

/// <summary>
/// Serialized by name. The CSV and Pdf output formats have no template form, so LibreOffice is
/// pinned to 5 to keep the same number as in ReportFileFormat.
/// </summary>
[JsonConverter(typeof(JsonStringEnumConverter))]
public enum ReportTemplateFormat
{
    /// <summary>
    /// No file format specified.
    /// </summary>
    None = 0,

    /// <summary>
    /// xlsx.
    /// </summary>
    Excel,

    /// <summary>
    /// xlsm.
    /// </summary>
    ExcelMacroEnabled,

    /// <summary>
    /// xls.
    /// </summary>
    Excel97,

    /// <summary>
    /// ods.
    /// </summary>
    LibreOffice = 5
}
