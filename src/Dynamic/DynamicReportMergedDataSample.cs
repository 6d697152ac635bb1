/*
 * Groups the samples from several time series that share one timestamp, and a null list reads as
 * empty through the base wrapper.
 */
namespace Lordetro.Em2s.Application.Reporting.Dynamic;

using System;
using System.Collections.Generic;

public class DynamicReportMergedDataSample : DynamicReportReadOnlyListWrapper<DynamicReportDataSample>
{
    public DynamicReportMergedDataSample(DateTime time, IReadOnlyList<DynamicReportDataSample> samples) : base(samples)
    {
        Time = time;
    }

    public DateTime Time { get; }
}
