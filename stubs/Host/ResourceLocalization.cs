// Stand-in for the host platform's resource localization provider (not available here).
namespace RallavikSystems.Em2s.Resource;

/// <summary>
/// The platform's resource localization provider. The reporting module only receives it
/// (ReportTemplateService keeps it and calls nothing on it), so it has no members here.
/// </summary>
public interface IResourceLocalizationProvider
{
}

public sealed class ResourceLocalizationProvider : IResourceLocalizationProvider
{
}
