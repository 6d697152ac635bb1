// Stand-in for the host platform's service registrations (not available here): registers the platform stand-ins as a host would.
using Lordetro.Em2s.Application.Entities.Templating;
using Lordetro.Em2s.Application.TimeSeries;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using RallavikSystems.Em2s.Execution;
using RallavikSystems.Em2s.Hierarchies;
using RallavikSystems.Em2s.Metadata;
using RallavikSystems.Em2s.TimeSeries;

namespace RallavikSystems.Em2s.Runtime
{
    public static class PlatformStandInsExtensions
    {
        /// <summary>
        /// Registers the platform stand-ins as singletons. Host settings: "Host:TimeZone" (a time zone
        /// id, default UTC) and "Host:Now" (a fixed current time, read as UTC; else the real clock).
        /// The in-memory stores (EntityStore, HierarchyStore, DataSamplesCommentStore) are resolvable
        /// by their own type for seeding.
        /// </summary>
        public static IServiceCollection AddPlatformStandIns(this IServiceCollection services, IConfiguration configuration)
        {
            services.AddOptions();
            services.AddSingleton<ITimeService>(new TimeService(configuration));
            services.AddSingleton<EntityStore>();
            services.AddSingleton<IEntityStore>(sp => sp.GetRequiredService<EntityStore>());
            services.AddSingleton<HierarchyStore>();
            services.AddSingleton<IHierarchyService>(sp => sp.GetRequiredService<HierarchyStore>());
            services.AddSingleton<IHierarchyView, FullHierarchyView>();
            services.AddSingleton<DataSamplesCommentStore>();
            services.AddSingleton<IDataSamplesCommentManager>(sp => sp.GetRequiredService<DataSamplesCommentStore>());
            services.AddSingleton<ITimeSeriesDataContainerManager, TimeSeriesDataContainerManager>();
            services.AddSingleton<IModelMetadata, ModelMetadata>();
            services.AddSingleton<IEntityTemplateMetadataProvider, EntityTemplateMetadataProvider>();
            services.AddSingleton<IHierarchyTemplatingQueryService, HierarchyTemplatingQueryService>();
            services.AddSingleton<DataSourceContextFactory>();
            return services;
        }
    }
}
