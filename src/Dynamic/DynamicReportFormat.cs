namespace Lordetro.Em2s.Application.Reporting.Dynamic;

/// <summary>
/// The file format a dynamic report is generated in.
/// </summary>
public enum DynamicReportFormat
{
    Docx,
    Pdf
}
