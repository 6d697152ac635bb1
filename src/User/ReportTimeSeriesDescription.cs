namespace Lordetro.Em2s.Application.Reporting.User;

/// <summary>
/// What a report shows about a series: its names, quantity and units, and the node above it. A
/// series that cannot be found gets the error description, which does not exist.
/// </summary>
public class ReportTimeSeriesDescription
{
    /// <summary>
    /// Gets a value indicating whether the series was found.
    /// </summary>
    public bool Exists { get; init; }

    public string Name { get; init; } = string.Empty;

    public string? Description { get; init; }

    /// <summary>
    /// Gets the names from the hierarchy root down to the series, joined by backslashes.
    /// </summary>
    public string Path { get; init; } = string.Empty;

    public string? Mnemonic { get; init; }

    /// <summary>
    /// Gets the name of the series' quantity.
    /// </summary>
    public string? Quantity { get; init; }

    /// <summary>
    /// Gets the symbol of the unit the values are reported in.
    /// </summary>
    public string? UnitSymbol { get; init; }

    /// <summary>
    /// Gets the number of decimals the values are shown with.
    /// </summary>
    public int DecimalPlaces { get; init; }

    public string? QuantityId { get; init; }

    public string? StorageUnitId { get; init; }

    /// <summary>
    /// Gets the identifier of the unit the values are reported in.
    /// </summary>
    public string? ReportUnitId { get; init; }

    /// <summary>
    /// Gets the node above the series, or null.
    /// </summary>
    public ReportTimeSeriesParentDescription? Parent { get; init; }

    /// <summary>
    /// The description of a series that was not found.
    /// </summary>
    public static ReportTimeSeriesDescription CreateErrorDescription() => new() { Exists = false };
}

/// <summary>
/// The node above a report series: its name, the localized name of its entity type and its mnemonic.
/// </summary>
public record ReportTimeSeriesParentDescription(string Name, LocalizableString? TypeName, string? Mnemonic);
