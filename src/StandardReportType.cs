namespace Lordetro.Em2s.Application.Reporting;

/// <summary>
/// The module's one report type.
/// </summary>
internal sealed class StandardReportType : IReportType
{
    public const string StandardReportTypeId = "Standard";

    /// <inheritdoc />
    public string Id => StandardReportTypeId;

    /// <inheritdoc />
    public LocalizableString DisplayName { get; } = LocalizableString.FromResource(() => ReportingUIResources.StandardReportTypeDisplayName);
}
