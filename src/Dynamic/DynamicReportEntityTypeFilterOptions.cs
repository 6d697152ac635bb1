namespace Lordetro.Em2s.Application.Reporting.Dynamic;

/// <summary>
/// The entity types dynamic reports can be made for, handed in by the host; each one also allows its
/// concrete derived types.
/// </summary>
public class DynamicReportEntityTypeFilterOptions
{
    public IList<DynamicReportEntityTypeFilter> EntityTypes { get; } = new List<DynamicReportEntityTypeFilter>();
}

/// <summary>
/// One allowed entity type of <see cref="DynamicReportEntityTypeFilterOptions"/>.
/// </summary>
/// <param name="EntityType">The CLR type of the entity.</param>
public record DynamicReportEntityTypeFilter(Type EntityType);
