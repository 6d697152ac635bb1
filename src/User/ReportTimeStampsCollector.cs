/*
 * Groups series so that every series in a group shares one sorted, duplicate-free array of all
 * sample times in that group. Series build up until a new group starts or the mapping is read.
 * Either event commits the pending group into the mapping.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RallavikSystems.Em2s;

namespace Lordetro.Em2s.Application.Reporting.User;

internal class ReportTimeStampsCollector
{
    private readonly List<string> currentSeries = [];
    private readonly HashSet<DateTime> currentTimestamps = [];
    private readonly Dictionary<string, DateTime[]> timestampMapping = [];

    public Dictionary<string, DateTime[]> TimestampMapping
    {
        get
        {
            // Reading the property closes the current group. The next series added after that
            // starts a new group even without startNewGroup.
            CommitTimestamps();
            return timestampMapping;
        }
    }

    public void ProcessTimeSeries(bool startNewGroup, string seriesKey, IEnumerable<ReportTimeSeriesDataSample> samples)
    {
        if (startNewGroup)
        {
            CommitTimestamps();
        }

        currentSeries.Add(seriesKey);
        // The HashSet drops duplicates. For example, series A at t2 and t1 and series B at t3 in
        // one group both map to [t1, t2, t3].
        currentTimestamps.AddRange(samples.Select(v => v.Time));
    }

    private void CommitTimestamps()
    {
        if (currentSeries.Count == 0)
        {
            return;
        }

        DateTime[] timestamps = currentTimestamps
                                .OrderBy(d => d)
                                .ToArray();

        foreach (string series in currentSeries)
        {
            // Every series in the group gets the same array instance. A key that appears again in
            // a later group has its entry replaced.
            timestampMapping[series] = timestamps;
        }

        currentSeries.Clear();
        currentTimestamps.Clear();
    }
}
