using Lordetro.Em2s.Application.BuildingBlocks.Entities;
using Lordetro.Em2s.Application.Hierarchy;
using RallavikSystems.Em2s.Execution;
using RallavikSystems.Em2s.Hierarchies;
using RallavikSystems.Em2s.TimeSeries;

namespace Lordetro.Em2s.Application.Reporting.Tests;

/// <summary>A site of the workspace, as a host's entity type.</summary>
public class TestSite : Entity
{
}

/// <summary>
/// Seeds the platform's stores as the platform would hold them: a site holding two hourly series,
/// Flow in m3/h (value = hour of the day, 2024-03-01 to 2024-03-03) and Power stored in kW and
/// shown in W (value = 10 + hour), with one missing Flow sample at 2024-03-02T05:00 and a comment
/// on Flow at 2024-03-01T02:00.
/// </summary>
internal sealed class TestWorkspace
{
    public static readonly DateTime Start = new(2024, 3, 1, 0, 0, 0, DateTimeKind.Utc);

    public TestWorkspace(TestHost host)
    {
        var hierarchy = host.Get<HierarchyStore>();
        var entities = host.Get<EntityStore>();
        this.CubicMetrePerHour = entities.AddEntity(new Unit { Name = "cubic metre per hour", Symbol = "m3/h" });
        this.Kilowatt = entities.AddEntity(new Unit { Name = "kilowatt", Symbol = "kW", Factor = 1000 });
        this.Watt = entities.AddEntity(new Unit { Name = "watt", Symbol = "W" });

        this.Site = hierarchy.AddNode(DefaultHierarchyDefinitions.WorkspaceHierarchy, new EntityHierarchyNode(new TestSite { Name = "Site" }));
        this.Flow = this.AddSeries(hierarchy, entities, "Flow", new Quantity { Name = "Flow", Unit = this.CubicMetrePerHour }, hour => hour);
        this.Power = this.AddSeries(hierarchy, entities, "Power",
            new Quantity { Name = "Power", Unit = this.Kilowatt, DisplayConfiguration = new QuantityDisplayConfiguration { DisplayUnit = this.Watt } },
            hour => 10 + hour);
        this.Flow.AddSamples(DataSample<double>.CreateMissing(Start.AddHours(29)));
        host.Get<DataSamplesCommentStore>().AddComment(this.Flow.Id, Start.AddHours(2), "pump restarted", Start);
    }

    public EntityHierarchyNode Site { get; }

    public ScalarTimeSeries Flow { get; }

    public ScalarTimeSeries Power { get; }

    public Unit CubicMetrePerHour { get; }

    public Unit Kilowatt { get; }

    public Unit Watt { get; }

    private ScalarTimeSeries AddSeries(HierarchyStore hierarchy, EntityStore entities, string name, Quantity quantity, Func<int, double> value)
    {
        entities.AddEntity(quantity);
        var series = new ScalarTimeSeries { Name = name, Quantity = quantity };
        for (var hour = 0; hour < 72; hour++)
        {
            series.AddSamples(new DataSample<double>(Start.AddHours(hour), value(hour % 24)));
        }

        hierarchy.AddNode(DefaultHierarchyDefinitions.WorkspaceHierarchy, new EntityHierarchyNode(series), this.Site.Id);
        return series;
    }
}
