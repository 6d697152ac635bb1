/*
 * Holds an optional custom format string for cell data.
 */
namespace Lordetro.Em2s.Application.Reporting.User;

public class CellDataFormat
{
    #region Properties

    public string? CustomFormat { get; init; }

    #endregion
}
