// Stand-in for the host platform's runtime initialization (module loading context and features); not available here.
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace RallavikSystems.Em2s.Runtime
{
    /// <summary>What the platform hands a module when it loads it.</summary>
    public class RuntimeInitializationContext
    {
        public RuntimeInitializationContext(IServiceCollection services, IConfiguration configuration)
        {
            Services = services;
            Configuration = configuration;
            Features = new RuntimeFeatures(services);
        }

        public IServiceCollection Services { get; }

        public IConfiguration Configuration { get; }

        public RuntimeFeatures Features { get; }
    }

    /// <summary>Entry point of the feature extension methods (Hierarchy, DataSources, UserReports...).</summary>
    public class RuntimeFeatures
    {
        internal RuntimeFeatures(IServiceCollection services) => Services = services;

        public IServiceCollection Services { get; }
    }
}
