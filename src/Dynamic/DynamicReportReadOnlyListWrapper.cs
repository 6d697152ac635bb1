namespace Lordetro.Em2s.Application.Reporting.Dynamic;

using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

/// <summary>
/// Basic wrapper around a readonly <see cref="List{T}"/> that turns <see cref="IReadOnlyList{T}.this[int]"/>
/// operator into a virtual operation that can be inherited.
/// </summary>
/// <typeparam name="T">
/// The type of items in the readonly list.
/// </typeparam>
public class DynamicReportReadOnlyListWrapper<T> : IReadOnlyList<T>
{
    private readonly IReadOnlyList<T> samples;

    [SuppressMessage("Style", "IDE0046:Convert to conditional expression", Justification = "Null checking")]
    public DynamicReportReadOnlyListWrapper(IReadOnlyList<T> samples)
    {
        var samplesOrEmpty = samples;

        if (samples == null)
        {
            samplesOrEmpty = Array.Empty<T>();
        }

        this.samples = samplesOrEmpty;
    }

    /// <summary>
    /// Total number of items in the set.
    /// </summary>
    public int Count => samples.Count;

    /// <summary>
    /// Indexes at or past the end return default instead of throwing, for example index 5 on three
    /// items returns null; negative indexes still reach the inner list.
    /// </summary>
    public T this[int index] => index < samples.Count ? samples[index] : default;

    public IEnumerator<T> GetEnumerator()
    {
        return samples.GetEnumerator();
    }

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
    {
        return samples.GetEnumerator();
    }
}
