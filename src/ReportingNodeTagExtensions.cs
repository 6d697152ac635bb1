using RallavikSystems.Em2s.Hierarchies;

namespace Lordetro.Em2s.Application.Reporting;

/// <summary>
/// Writes the report rights of the current user into the tags of an enriched hierarchy node, under
/// the names below, so that the host can tell which report actions a node offers.
/// </summary>
public static class ReportingNodeTagExtensions
{
    public const string UserReportsTag = "UserReports";
    public const string CanGenerateUserReportsTag = "UserReports.CanGenerate";
    public const string CanEditUserReportsTag = "UserReports.CanEdit";
    public const string DynamicReportsTag = "DynamicReports";
    public const string CanEditDynamicReportsTag = "DynamicReports.CanEdit";

    /// <summary>
    /// Marks user reports as listed on the node, with the generate and edit rights.
    /// </summary>
    public static HierarchyNodeTags AllowUserReports(this HierarchyNodeTags tags, bool canGenerate, bool canEdit)
    {
        tags[UserReportsTag] = true;
        tags[CanGenerateUserReportsTag] = canGenerate;
        tags[CanEditUserReportsTag] = canEdit;
        return tags;
    }

    /// <summary>
    /// Marks dynamic reports as generated on the node, with the edit right.
    /// </summary>
    public static HierarchyNodeTags AllowDynamicReports(this HierarchyNodeTags tags, bool canEdit)
    {
        tags[DynamicReportsTag] = true;
        tags[CanEditDynamicReportsTag] = canEdit;
        return tags;
    }
}
