/*
 * Holds one time series sample: a timestamp, an optional numeric value and three state
 * descriptors, each of which prints as its label.
 */
namespace Lordetro.Em2s.Application.Reporting.Dynamic;

using System;

public record DynamicReportDataSample
{
    public DateTime Time { get; init; }

    public double? Value { get; init; }

    public DynamicReportDataSampleStateMetadata Validity { get; init; }

    public DynamicReportDataSampleStateMetadata Status { get; init; }

    public DynamicReportDataSampleStateMetadata Quality { get; init; }
}

public record DynamicReportDataSampleStateMetadata(
    string Value,
    string Label
    )
{
    public override string ToString()
    {
        return Label;
    }
}
