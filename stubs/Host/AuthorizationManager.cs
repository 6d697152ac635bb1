// Stand-in for the host platform's authorization manager (not available here).
namespace RallavikSystems.Em2s.Authorization;

/// <summary>
/// The platform's authorization manager. The reporting module only receives it
/// (ReportTemplateService keeps it and calls nothing on it), so it has no members here.
/// </summary>
public interface IAuthorizationManager
{
}

public sealed class AuthorizationManager : IAuthorizationManager
{
}
