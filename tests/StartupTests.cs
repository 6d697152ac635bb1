/*
 * Checks that every service type the reporting module registers from its own assembly can be
 * resolved, using a TestHost and a fresh scope.
 */
using Microsoft.Extensions.DependencyInjection;

namespace Lordetro.Em2s.Application.Reporting.Tests;

public class StartupTests
{
    [Fact]
    public void EveryServiceThatAddReportingCoreRegistersResolves()
    {
        using var host = new TestHost();
        using var scope = host.Provider.CreateScope();

        // Open generic definitions are skipped because GetRequiredService cannot build them
        // without type arguments.
        var moduleServices = host.Services
            .Where(d => d.ServiceType.Assembly == typeof(ReportingCoreExtensions).Assembly && !d.ServiceType.IsGenericTypeDefinition)
            .Select(d => d.ServiceType)
            .Distinct()
            .ToList();

        // These two checks stop the loop from passing on an empty list.
        Assert.Contains(typeof(IReportTemplateService), moduleServices);
        Assert.Contains(typeof(IReportRepository), moduleServices);
        foreach (var serviceType in moduleServices)
        {
            Assert.NotNull(scope.ServiceProvider.GetRequiredService(serviceType));
        }
    }
}
