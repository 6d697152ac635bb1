namespace Lordetro.Em2s.Application.Reporting.User;

/// <summary>
/// This class contains the result of a report generation process.
/// </summary>
public class ReportGenerationResult
{
    /// <summary>
    /// Gets the string containing the generated report's file name.
    /// </summary>
    public string FileName { get; init; }

    /// <summary>
    /// Gets the byte array of the generated report's content.
    /// </summary>
    public byte[] Content { get; init; }

    /// <summary>
    /// Gets the starting date of report aka. report's from date.
    /// </summary>
    public DateTime FromDate { get; init; }

    /// <summary>
    /// Gets the ending date of report aka. report's to date.
    /// </summary>
    public DateTime ToDate { get; init; }

    /// <summary>
    /// Gets the starting date of the data being generated for the time series, into each report's worksheet.
    /// </summary>
    public DateTime DataStart { get; init; }

    /// <summary>
    /// Gets the ending date of the data being generated for the time series, into each report's worksheet.
    /// </summary>
    public DateTime DataEnd { get; init; }
}
