/*
 * Each test builds a TestHost through NewHost with a chosen current user profile and optional
 * settings, then asks a platform service what the reporting module contributed. Rights come from
 * IAuthorizationChecker for a random node id, the menu from the single registered IMenuProvider,
 * and node tags from enriching the workspace site found through IHierarchyService. The dynamic
 * reports feature flag setting decides whether the menu is one link or a group.
 */
using Lordetro.Em2s.Application.Authorization;
using Lordetro.Em2s.Application.Hierarchy;
using Lordetro.Em2s.Application.Web.API.Abstractions.Menu;
using RallavikSystems.Em2s.Hierarchies;
using Tags = Lordetro.Em2s.Application.Reporting.ReportingNodeTagExtensions;

namespace Lordetro.Em2s.Application.Reporting.Tests;

/// <summary>What the module adds to the platform around it: grants, menu and node tags.</summary>
public class PlatformIntegrationTests
{
    /// <summary>
    /// User and Manager can both list, generate and generate dynamic reports; only Manager may edit
    /// reports and dynamic reports.
    /// </summary>
    [Theory]
    [InlineData(PlatformProfiles.User, false)]
    [InlineData(PlatformProfiles.Manager, true)]
    public async Task ProfilesAreGrantedTheirReportRights(string profile, bool canEdit)
    {
        using var host = NewHost(profile);
        var checker = host.Get<IAuthorizationChecker>();
        var nodeId = Guid.NewGuid();

        // The five answers are gathered in one array so a single comparison shows which right
        // differs.
        Assert.Equal(
            [true, true, canEdit, true, canEdit],
            new[]
            {
                await checker.CanListReportsAsync(nodeId),
                await checker.CanGenerateReportsAsync(nodeId),
                await checker.CanEditReportsAsync(nodeId),
                await checker.CanGenerateDynamicReportsAsync(nodeId),
                await checker.CanEditDynamicReportsAsync(nodeId),
            });
    }

    [Fact]
    public async Task WithoutDynamicReportsTheMenuIsOneLinkToUserReports()
    {
        using var host = NewHost(PlatformProfiles.User);

        // Without the feature flag the provider returns exactly one item, and it is a direct link,
        // not a group.
        var item = Assert.IsType<MenuItemRouterLink>(Assert.Single(await MenuItems(host)));

        Assert.Equal(("core.reports", "/reporting/user-reports", 250, "fas fa-books", "Customised reports"),
            (item.Id, item.RouterLink, item.Order, item.IconCssClass, item.Label.Value));
        // The link is shown only to profiles holding ListReports.
        Assert.Equal([ReportingHierarchicalPermissions.ListReports], item.ProfilesPermissions);
    }

    [Fact]
    public async Task WithDynamicReportsTheMenuIsAGroupOfUserAndDynamicReports()
    {
        // The feature flag setting turns the single link into a group.
        using var host = NewHost(PlatformProfiles.Manager, ("FeatureManagement:DynamicReports", "true"));

        var group = Assert.IsType<MenuItemGroup>(Assert.Single(await MenuItems(host)));

        Assert.Equal(("core.reports", 250, "fas fa-books", "Customised reports"), (group.Id, group.Order, group.IconCssClass, group.Label.Value));
        Assert.Equal([DeviceType.Desktop, DeviceType.Mobile], group.DeviceTypes);
        // User reports need ListReports and dynamic reports need GenerateDynamicReports; the group
        // keeps the id, order, icon and label the lone link had.
        Assert.Collection(group.Children,
            child => AssertLink(child, "core.reports.user-reports", "/reporting/user-reports", "USER REPORTS", ReportingHierarchicalPermissions.ListReports),
            child => AssertLink(child, "core.reports.dynamic-reports", "/reporting/dynamic-reports", "CUSTOM REPORTS", ReportingHierarchicalPermissions.GenerateDynamicReports));
    }

    [Fact]
    public void EnrichedNodesCarryTheReportRights()
    {
        using var host = NewHost(PlatformProfiles.User);
        var site = new TestWorkspace(host).Site;

        // With the User profile, listing and generating are true and editing of both report kinds
        // is false.
        var tags = Enrich(host, site.Id);

        Assert.Equal(new HierarchyNodeTags
        {
            [Tags.UserReportsTag] = true,
            [Tags.CanGenerateUserReportsTag] = true,
            [Tags.CanEditUserReportsTag] = false,
            [Tags.DynamicReportsTag] = true,
            [Tags.CanEditDynamicReportsTag] = false,
        }, tags);
    }

    [Fact]
    public void WithoutListReportsANodeCarriesOnlyTheDynamicReportRights()
    {
        using var host = NewHost("Operator");
        // The profile is granted GenerateDynamicReports here; the result shows it holds nothing
        // that lets it list user reports.
        host.Get<IAuthorizationConfigurationContext>().GrantPermissionsForProfile("Operator", ReportingHierarchicalPermissions.GenerateDynamicReports);
        var site = new TestWorkspace(host).Site;

        var tags = Enrich(host, site.Id);

        // The user report tags are absent rather than false when ListReports is missing.
        Assert.Equal(new HierarchyNodeTags { [Tags.DynamicReportsTag] = true, [Tags.CanEditDynamicReportsTag] = false }, tags);
    }

    /// <summary>
    /// The profile is appended as Host:CurrentUser:Profile; ToDictionary throws if the given
    /// settings also carry that key.
    /// </summary>
    private static TestHost NewHost(string profile, params (string Key, string Value)[] settings) =>
        new(settings.Append(("Host:CurrentUser:Profile", profile)).ToDictionary(s => s.Item1, s => (string?)s.Item2));

    /// <summary>
    /// Assert.Single also checks that exactly one menu provider is registered.
    /// </summary>
    private static async Task<IReadOnlyList<MenuItemBase>> MenuItems(TestHost host) =>
        await Assert.Single(host.Get<IEnumerable<IMenuProvider>>()).GetMenuItemsAsync();

    private static HierarchyNodeTags Enrich(TestHost host, Guid nodeId)
    {
        var hierarchy = host.Get<IHierarchyService>();
        // The node is looked up in the workspace hierarchy; the null-forgiving operators make a
        // missing definition or node fail the test.
        return hierarchy.Enrich(hierarchy.GetNode(hierarchy.GetDefinition(DefaultHierarchyDefinitions.WorkspaceHierarchy)!, nodeId)!);
    }

    private static void AssertLink(MenuItemBase item, string id, string routerLink, string label, ProfilePermission permission)
    {
        var link = Assert.IsType<MenuItemRouterLink>(item);
        Assert.Equal((id, routerLink, label), (link.Id, link.RouterLink, link.Label.Value));
        // Each child link must carry exactly one profile permission.
        Assert.Equal([permission], link.ProfilesPermissions);
    }
}
