/*
 * Registers the reporting module into the runtime. It adds the services for templates, reports,
 * execution, publishing and dynamic reports, in-memory storage defaults, and the feature hooks for
 * data sources, the menu and hierarchy node tagging. It then binds ReportOptions from
 * configuration. A separate entry point grants reporting permissions to the built-in profiles.
 * Because everything here is a container registration, AddReportingCore has to run before the
 * service provider is built.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using RallavikSystems.Em2s.Hierarchies;
using RallavikSystems.Em2s.Runtime;
using Lordetro.Em2s.Application.Authorization;
using Lordetro.Em2s.Application.BuildingBlocks.Entities;
using Lordetro.Em2s.Application.DataSources;
using Lordetro.Em2s.Application.Hierarchy;
using Lordetro.Em2s.Application.Reporting.Dynamic;
using Lordetro.Em2s.Application.Reporting.Storage;
using Lordetro.Em2s.Application.Reporting.User;

namespace Lordetro.Em2s.Application.Reporting;

public static class ReportingCoreExtensions
{
    /// <summary>
    /// Returns the same context so it can be chained with other module registrations.
    /// </summary>
    public static RuntimeInitializationContext AddReportingCore(this RuntimeInitializationContext context)
    {
        // Report
        _ = context.Services.AddTransient<IReportTemplateLibraryService, ReportTemplateLibraryService>();
        _ = context.Services.AddTransient<IReportTemplateLibraryCategoryService, ReportTemplateLibraryCategoryService>();
        _ = context.Services.AddTransient<IReportAttachmentService, ReportAttachmentService>();
        _ = context.Services.AddTransient<IReportService, ReportService>();
        // Only the time-series implementation is registered for IReportExecutionService; a later
        // AddTransient of the same interface would take over single resolution, because the last
        // registration wins.
        _ = context.Services.AddTransient<IReportExecutionService, ReportTimeSeriesExecutionService>();
        _ = context.Services.AddTransient<IReportTimeSeriesAggregationService, ReportTimeSeriesAggregationService>();
        _ = context.Services.AddTransient<IReportFileExtensionProvider, ReportFileExtensionProvider>();
        _ = context.Services.AddTransient<IReportTemplateFileExtensionProvider, ReportTemplateFileExtensionProvider>();
        _ = context.Services.AddTransient<IReportFileNameProvider, ReportFileNameProvider>();
        _ = context.Services.AddTransient<IAsposeSaveFormatProvider, AsposeSaveFormatProvider>();
        _ = context.Services.AddTransient<IReportLogService, ReportLogService>();
        _ = context.Services.AddTransient<IDefaultReportTemplateFileProvider, DefaultReportTemplateFileProvider>();
        // Registered by concrete type only, so consumers must depend on ReportDataSourceManager
        // itself, not on an interface.
        _ = context.Services.AddTransient<ReportDataSourceManager>();
        _ = context.Services.AddTransient<IReportSubscriptionService, ReportSubscriptionService>();
        _ = context.Services.AddTransient<IReportPublisher, ReportPublisher>();
        _ = context.Services.AddTransient<IReportTemplateService, ReportTemplateService>();

        // Storage: in memory, unless the host registered its own
        context.Services.TryAddSingleton<InMemoryReportingStore>();
        // TryAdd registers only when the service type has no registration yet, so repositories a
        // host registered earlier are kept. Singleton lifetime gives one instance per container,
        // shared by all the transient services that use it.
        context.Services.TryAddSingleton<IReportRepository, InMemoryReportRepository>();
        context.Services.TryAddSingleton<IReportAttachmentRepository, InMemoryReportAttachmentRepository>();
        context.Services.TryAddSingleton<IReportTemplateRepository, InMemoryReportTemplateRepository>();
        context.Services.TryAddSingleton<IReportTemplateLibraryRepository, InMemoryReportTemplateLibraryRepository>();
        context.Services.TryAddSingleton<IReportTemplateLibraryCategoryRepository, InMemoryReportTemplateLibraryCategoryRepository>();
        context.Services.TryAddSingleton<IReportSubscriptionRepository, InMemoryReportSubscriptionRepository>();
        context.Services.TryAddSingleton<IReportLogRepository, InMemoryReportLogRepository>();
        context.Services.TryAddSingleton<IDynamicReportRepository, InMemoryDynamicReportRepository>();

        // Publishing channels handlers
        _ = context.Services.AddTransient<IReportPublishingChannelHandler, EmailReportPublishingChannelHandler>();

        // Validators
        _ = context.Services.AddTransient<DefaultReportCreationRequestValidator>();

        // Report features
        _ = context
            .Features
            .UserReports(options =>
            {
                // Pairs the default report data source type with its content provider under the
                // user reports feature.
                options.RegisterReportDataSource<DefaultReportDataSource, DefaultReportDataSourceContentProvider>();
            });

        // TryAdd lets an IDefaultReportingSourceProvider registered earlier by the host replace
        // this default.
        context.Services.TryAddTransient<IDefaultReportingSourceProvider, DefaultReportDataSourceProvider>();

        context.Features.DataSources(options =>
        {
            // The same DefaultReportDataSourceProvider class is also registered as the reporting
            // data source provider for EntityHierarchyNode.
            options.RegisterReportingDataSourceProvider<EntityHierarchyNode, DefaultReportDataSourceProvider>();
        });

        // Menu
        context.Services.RegisterMenuProvider<ReportingMenuProvider>();

        context.Features.Hierarchy(options =>
        {
            // One enricher type is attached to both the workspace and the navigation hierarchies,
            // so nodes in either carry the reporting permission tags.
            options.RegisterWorkspaceHierarchyNodeFilter<ReportingNodePermissionEnricher>();
            options.RegisterNavigationHierarchyNodeFilter<ReportingNodePermissionEnricher>();
        });

        // Report Type
        _ = context.Services.AddTransient<IReportTypeService, ReportTypeService>();
        // Singleton, unlike the transient IReportTypeService; more IReportType registrations add
        // more report types, which resolve together through IEnumerable<IReportType>.
        _ = context.Services.AddSingleton<IReportType, StandardReportType>();
        
        // Report Data Filter
        _ = context.Services.AddTransient<IReportDataFilterService, ReportDataFilterService>();

        // Dynamic Report
        _ = context.Services.AddTransient<IDynamicReportService, DynamicReportService>();
        _ = context.Services.AddTransient<IDynamicReportEntityProvider, DynamicReportEntityProvider>();
        // Concrete-type singleton, so one instance is shared by the transient services that depend
        // on it, and any state it holds lasts as long as the container.
        _ = context.Services.AddSingleton<DynamicReportEntityTypeFilterService>();
        _ = context.Services.AddTransient<IDynamicReportGenerationService, DynamicReportGenerationService>();

        // Dynamic Report Data Source
        _ = context.Services.AddScoped<DynamicReportDataSourceFactoryProvider>();
        // The factory provider just above is scoped, so resolving it from the root container
        // instead of a scope fails when scope validation is on. The factories are transient and
        // resolved by concrete type, and they match the types named in the registrations below.
        _ = context.Services.AddTransient<DynamicReportDataSourceProvider>();
        _ = context.Services.AddTransient<IDynamicReportEntityFactory, DynamicReportEntityFactory>();
        _ = context.Services.AddTransient<ReportContextDataSourceFactory>();
        _ = context.Services.AddTransient<SelectedEntityDataSourceFactory>();
        _ = context.Services.AddTransient<QueryDataSourceFactory>();
        _ = context.Services.Configure<DynamicReportDataSourceFactoryOptions>(options =>
        {
            // Each key maps to an entity base type and the factory to resolve, so "query" pairs
            // Entity with QueryDataSourceFactory. Because the indexer assigns, a later Configure
            // with the same key overwrites the entry.
            options.Registrations["context"] = (typeof(Entity), typeof(ReportContextDataSourceFactory));
            options.Registrations["entity"] = (typeof(Entity), typeof(SelectedEntityDataSourceFactory));
            options.Registrations["query"] = (typeof(Entity), typeof(QueryDataSourceFactory));
        });

        // Configure options
        context.ConfigureReportOptions();

        return context;
    }

    /// <summary>
    /// User gets only the two generate permissions, while Manager and SystemAdministrator get the
    /// same four generate and edit permissions; ListReports is not granted directly to any profile
    /// here.
    /// </summary>
    public static IAuthorizationConfigurationContext ConfigureReportingAuthorization(this IAuthorizationConfigurationContext context)
    {
        _ = context.GrantPermissionsForProfile(
            PlatformProfiles.User,
            ReportingHierarchicalPermissions.GenerateReports,
            ReportingHierarchicalPermissions.GenerateDynamicReports);
        _ = context.GrantPermissionsForProfile(
            PlatformProfiles.Manager,
            ReportingHierarchicalPermissions.GenerateReports,
            ReportingHierarchicalPermissions.EditReports,
            ReportingHierarchicalPermissions.GenerateDynamicReports,
            ReportingHierarchicalPermissions.EditDynamicReports);
        _ = context.GrantPermissionsForProfile(
            PlatformProfiles.SystemAdministrator,
            ReportingHierarchicalPermissions.GenerateReports,
            ReportingHierarchicalPermissions.EditReports,
            ReportingHierarchicalPermissions.GenerateDynamicReports,
            ReportingHierarchicalPermissions.EditDynamicReports);

        return context;
    }

    private static RuntimeInitializationContext ConfigureReportOptions(this RuntimeInitializationContext context)
    {
        // Binds the configuration section named by ReportOptions.Key onto ReportOptions; a missing
        // section leaves every option at its default.
        _ = context.Services.Configure<ReportOptions>(context.Configuration.GetSection(ReportOptions.Key));

        return context;
    }
}
