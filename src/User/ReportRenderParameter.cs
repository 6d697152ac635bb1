using System.Globalization;

namespace Lordetro.Em2s.Application.Reporting.User;

/// <summary>
/// This class contains all the parameters to be used when
/// rendering the report's content in the worksheets.
/// </summary>
internal class ReportRenderParameter
{
    /// <summary>
    /// Gets the current culture for rendering the report's content.
    /// </summary>
    public CultureInfo Culture { get; init; }

    /// <summary>
    /// Gets the time zone info for rendering the report's content.
    /// </summary>
    public TimeZoneInfo TimeZoneInfo { get; init; }

    /// <summary>
    /// Gets the maximum number of rows for
    /// a worksheet.
    /// </summary>
    public int MaxWorksheetRowLimitation { get; init; }

    /// <summary>
    /// Gets the maximum number of columns for
    /// a worksheet.
    /// </summary>
    public int MaxWorksheetColumnLimitation { get; init; }

    /// <summary>
    /// Gets a value indicating whether the report is an old school V1 report.
    /// </summary>
    public bool IsCompatibleV1 { get; init; }
}
