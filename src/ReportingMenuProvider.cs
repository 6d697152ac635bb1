/*
 * Builds the reporting entries for the application menu and picks the layout from the
 * DynamicReports feature flag. With the flag off it returns one link to user reports. With it on
 * it returns a group holding links to user reports and dynamic reports. Each item is restricted to
 * a profile permission, and every builder gets a new MenuItemBuildContext over the injected
 * service provider.
 */
using Microsoft.FeatureManagement;
using Lordetro.Em2s.Application.Web.API.Abstractions.Menu;
using Lordetro.Em2s.Application.Reporting.Configuration;

namespace Lordetro.Em2s.Application.Reporting;

[System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
internal class ReportingMenuProvider : IMenuProvider
{
    private readonly IServiceProvider serviceProvider;
    private readonly IFeatureManager featureManager;

    public ReportingMenuProvider(
        IServiceProvider serviceProvider,
        IFeatureManager featureManager)
    {
        this.serviceProvider = serviceProvider;
        this.featureManager = featureManager;
    }

    /// <summary>
    /// The flag is read on every call, so the returned layout follows its current state.
    /// </summary>
    public async Task<IReadOnlyList<MenuItemBase>> GetMenuItemsAsync()
    {
        if (!await this.featureManager.IsEnabledAsync(ReportConstants.DynamicReportsFeatureFlag))
        {
            // The lone link reuses the group's id, order 250 and icon, so the entry keeps the same
            // identity and position whichever layout is active.
            MenuItemBase reportMenuItem = MenuItemRouterLink
                .Create(
                    RallavikSystems.Em2s.LocalizableString.FromResource(() => ReportingUIResources.ReportingMenuItemLabel),
                    new MenuItemBuildContext(this.serviceProvider),
                    MenuCategory.Core)
                .WithRouterLink("/reporting/user-reports")
                .WithOrder(250)
                .WithIconCssClass("fas fa-books")
                .WithId(ReportingMenuItems.Group)
                .WithProfilesPermissions(ReportingHierarchicalPermissions.ListReports)
                .Build();

            return new[] { reportMenuItem };
        }

        // The child links set no order, icon or device types; the group sets these instead.
        MenuItemBase userReportsMenuItem = MenuItemRouterLink
            .Create(
                RallavikSystems.Em2s.LocalizableString.FromResource(() => ReportingUIResources.UserReportsMenuItemLabel),
                new MenuItemBuildContext(this.serviceProvider),
                MenuCategory.Core)
            .WithRouterLink("/reporting/user-reports")
            .WithId(ReportingMenuItems.UserReports)
            .WithProfilesPermissions(ReportingHierarchicalPermissions.ListReports)
            .Build();

        // Gated on GenerateDynamicReports rather than ListReports, which matches the check the
        // node enricher uses before adding the dynamic report tag.
        MenuItemBase dynamicReportsMenuItem = MenuItemRouterLink
            .Create(
                RallavikSystems.Em2s.LocalizableString.FromResource(() => ReportingUIResources.DynamicReportsMenuItemLabel),
                new MenuItemBuildContext(this.serviceProvider),
                MenuCategory.Core)
            .WithRouterLink("/reporting/dynamic-reports")
            .WithId(ReportingMenuItems.DynamicReports)
            .WithProfilesPermissions(ReportingHierarchicalPermissions.GenerateDynamicReports)
            .Build();

        // Only this group declares device types, desktop and mobile; the single link in the
        // flag-off branch declares none.
        MenuItemBase reportingMenuItemGroup = MenuItemGroup
            .Create(
                RallavikSystems.Em2s.LocalizableString.FromResource(() => ReportingUIResources.ReportingMenuItemLabel),
                new MenuItemBuildContext(this.serviceProvider),
                MenuCategory.Core)
            .WithOrder(250)
            .WithIconCssClass("fas fa-books")
            .WithId(ReportingMenuItems.Group)
            .WithDeviceTypes(DeviceType.Desktop, DeviceType.Mobile)
            .AddChild(userReportsMenuItem)
            .AddChild(dynamicReportsMenuItem)
            .Build();

        return new[] { reportingMenuItemGroup };
    }
}
