using System.Text.Json.Serialization;

namespace Lordetro.Em2s.Application.Reporting.User;

/// <summary>
/// Values are serialized by name, and the numbers skip 2, so existing numeric values must not be
/// reused or shifted.
/// </summary>
[JsonConverter(typeof(JsonStringEnumConverter))]
public enum ReportAggregationMethodType
{
    /// <summary>
    /// The mean value (average of all data samples...)
    /// </summary>
    Average = 1,

    /// <summary>
    /// The maximum value.
    /// <para />
    /// H1.max
    /// </summary>
    Maximum = 3,

    /// <summary>
    /// The minimum value.
    /// <para />
    /// H1.min
    /// </summary>
    Minimum = 4,

    /// <summary>
    /// The sum of the values.
    /// </summary>
    Sum = 5,

    /// <summary>
    /// The count of the values.
    /// <para />
    /// H1.tot
    /// </summary>
    Count = 6,

    /// <summary>
    /// The integration by rectangle method.
    /// <para />
    /// H1.rint
    /// </summary>
    RectangleIntegral = 7,

    /// <summary>
    /// The integration by trapeze method.
    /// <para />
    /// H1.tint
    /// </summary>
    TrapezoidalIntegral = 8,

    /// <summary>
    /// The standard deviation.
    /// </summary>
    StandardDeviation = 9,

    /// <summary>
    /// The last value
    /// </summary>
    Last = 10,

    /// <summary>
    /// The median value
    /// </summary>
    Median = 11,
}
