namespace Lordetro.Em2s.Application.Reporting.Dynamic;

using System;
using RallavikSystems.Em2s;
using Lordetro.Em2s.Application.Entities.Templating;

/// <summary>
/// Describes the entity types that are available for the dynamic reports generation module.
/// A dynamic report type is uniquely identified by its <see cref="Code"/>.
/// The <see cref="Code"/> links a dynamic report
/// to the entity type (see <see cref="DynamicReport.EntityType"/>).
/// </summary>
public record DynamicReportEntityType
{
    /// <summary>
    /// The identifier for this dynamic report type. Currently defined as the fully qualified entity type name.
    /// </summary>
    [EntityProperty(required: true)]
    public string Code { get; init; }

    /// <summary>
    /// The displayable name of this dynamic report type. To be shown in the user interface.
    /// </summary>
    public LocalizableString DisplayName { get; init; }

    /// <summary>
    /// The CLR <see cref="Type"/> of the entity type for which this dynamic report is defined.
    /// </summary>
    public Type ClrType { get; init; }
}
