namespace Lordetro.Em2s.Application.Reporting;

/// <summary>
/// A kind of user report; reports refer to it by its identifier.
/// </summary>
public interface IReportType
{
    /// <summary>
    /// Gets the identifier of the report type, compared case-insensitively.
    /// </summary>
    string Id { get; }

    /// <summary>
    /// Gets the name of the report type to show in the user interface.
    /// </summary>
    LocalizableString DisplayName { get; }
}
