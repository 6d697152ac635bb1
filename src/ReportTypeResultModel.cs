namespace Lordetro.Em2s.Application.Reporting;

/// <summary>
/// Result of the ReportTypeQuery
/// </summary>
/// <param name="Id">Report type identifier</param>
/// <param name="DisplayName">Report type display name</param>
public record ReportTypeResultModel(string Id, string DisplayName);
