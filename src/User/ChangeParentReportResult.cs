/*
 * Returns the re-parented report and whether its variables were removed.
 */
namespace Lordetro.Em2s.Application.Reporting.User;

public class ChangeParentReportResult
{
    #region Properties

    public required Report Report { get; init; }
    public bool VariablesHaveBeenRemoved { get; init; }

    #endregion
}
