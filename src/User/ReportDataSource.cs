using Lordetro.Em2s.Application.Hierarchy;

namespace Lordetro.Em2s.Application.Reporting.User;

/// <summary>
/// Where a report series reads its data: the identifier of the source and the units its values are
/// stored and reported in. Each kind of source derives from this class and is served by the content
/// provider registered for it (see UserReports).
/// </summary>
public abstract class ReportDataSource : DataSource
{
    /// <summary>
    /// Gets or sets the identifier of the source, for example a time series id.
    /// </summary>
    public string Id { get; set; } = null!;

    /// <summary>
    /// Gets or sets the identifier of the quantity of the source's values.
    /// </summary>
    public string? QuantityId { get; set; }

    /// <summary>
    /// Gets or sets the identifier of the unit the values are stored in.
    /// </summary>
    public string? StorageUnitId { get; set; }

    /// <summary>
    /// Gets or sets the identifier of the unit the values are reported in; null uses the quantity's
    /// display unit.
    /// </summary>
    public string? ReportUnitId { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether the source was taken from a hierarchy node.
    /// </summary>
    public bool IsLinkedToHierarchy { get; set; }

    /// <summary>
    /// Returns a copy of this data source, of the same type.
    /// </summary>
    internal ReportDataSource Copy() => (ReportDataSource)this.MemberwiseClone();

    /// <inheritdoc />
    public override string ToString() => this.Id;
}
