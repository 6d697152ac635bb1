using System.Text.Json.Serialization;

namespace Lordetro.Em2s.Application.Reporting.User;

/// <summary>
/// Serialized by name. The members up to Excel97 share numbers with ReportTemplateFormat, and its
/// LibreOffice is pinned to 5 to match this one, so keep the order fixed.
/// </summary>
[JsonConverter(typeof(JsonStringEnumConverter))]
public enum ReportFileFormat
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
    /// csv.
    /// </summary>
    CSV,

    /// <summary>
    /// ods.
    /// </summary>
    LibreOffice,

    /// <summary>
    /// pdf.
    /// </summary>
    Pdf
}
