namespace Lordetro.Em2s.Application.Reporting;

/// <summary>
/// The module's one report type.
/// </summary>
internal sealed class StandardReportType : IReportType
{
    /// <inheritdoc />
    public string Id => "Standard";

    /// <inheritdoc />
    public LocalizableString DisplayName { get; } = LocalizableString.FromResource(() => ReportingUIResources.StandardReportTypeDisplayName);
}
