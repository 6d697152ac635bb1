using RallavikSystems.Em2s;

namespace Lordetro.Em2s.Application.Reporting.User;

/// <summary>
/// Input for recording a generation run; identity and start are fixed at creation, while measures
/// are filled in as the run proceeds.
/// </summary>
public class ReportLogCreationRequest
{
    public Guid ReportId { get; init; }
    public string Format { get; init; } = null!;
    public DateTime TimeStart { get; init; }

    /// <remarks>
    /// This property is mutable to support measures done during the log creation
    /// </remarks>
    public DateTime TimeEnd { get; set; }

    /// <remarks>
    /// This property is mutable to support measures done during the log creation
    /// </remarks>
    public long TimeDataRetrieval { get; set; }

    /// <remarks>
    /// This property is mutable to support measures done during the log creation
    /// </remarks>
    public long TimeProcessing { get; set; }

    /// <remarks>
    /// This property is mutable to support measures done during the log creation
    /// </remarks>
    public long TimeRendering { get; set; }

    /// <remarks>
    /// This property is mutable to support changes done during the log creation
    /// </remarks>
    public ReportRenderingStatus Status { get; set; }

    /// <remarks>
    /// This property is mutable to support changes done during the log creation
    /// </remarks>
    public int ByteCount { get; set; }

    /// <remarks>
    /// This property is mutable to support changes done during the log creation
    /// </remarks>
    public int RowCount { get; set; }
    public ReportLogParameters? Parameters { get; init; }

    /// <summary>
    /// Summary used in logs; TimeEnd may still be its default if it has not been set yet.
    /// </summary>
    public override string ToString()
    {
        return $"Report Creation for report Id '{ReportId}' with '{Format}' format between {TimeStart.ToStringIso8601Format()} and {TimeEnd.ToStringIso8601Format()}";
    }
}
