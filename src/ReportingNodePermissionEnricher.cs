/*
 * Hierarchy node filter that tags each node with the reporting rights the authorization checker
 * grants at that node, separately for user reports and dynamic reports.
 */
using RallavikSystems.Em2s.Hierarchies;
using Lordetro.Em2s.Application.Authorization;
using Lordetro.Em2s.Application.Web.API.Hierarchy;

namespace Lordetro.Em2s.Application.Reporting;

[System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
internal class ReportingNodePermissionEnricher : HierarchyNodeFilter<HierarchyNode>
{
    private readonly IAuthorizationChecker authorizationChecker;

    public ReportingNodePermissionEnricher(IAuthorizationChecker authorizationChecker)
    {
        this.authorizationChecker = authorizationChecker;
    }

    protected override void OnEnrichNode(HierarchyNode node, IHierarchyNodeEnrichContext context)
    {
        // OnEnrichNode is synchronous, so the async checks are run to completion before it
        // returns, which costs up to five authorization calls per node.
        RallavikSystems.Em2s.AsyncHelper.RunSynchronously(async () =>
        {
            // Generate and edit are looked up only when listing is granted; without it, no
            // user-report tag is added at all.
            if (await this.authorizationChecker.CanListReportsAsync(node.Id))
            {
                bool canGenerate = await this.authorizationChecker.CanGenerateReportsAsync(node.Id);
                bool canEdit = await this.authorizationChecker.CanEditReportsAsync(node.Id);

                context.Tags.AllowUserReports(canGenerate, canEdit);
            }

            // Checked regardless of the listing result, so a node can allow dynamic reports
            // without allowing user reports.
            if (await this.authorizationChecker.CanGenerateDynamicReportsAsync(node.Id))
            {
                bool canEdit = await this.authorizationChecker.CanEditDynamicReportsAsync(node.Id);

                context.Tags.AllowDynamicReports(canEdit);
            }
        });
    }
}
