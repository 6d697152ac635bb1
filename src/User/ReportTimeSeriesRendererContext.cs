/*
 * Describes one time series as the renderer sees it: its data source, metadata, samples and the
 * display switches that decide which columns it fills. It builds on the inherited error fields,
 * whose IsError starts as true.
 */
using System;
using System.Collections.Generic;

namespace Lordetro.Em2s.Application.Reporting.User;
internal class ReportTimeSeriesRendererContext : ValidationResult
{
    /// <summary>
    /// Key is unique for enumeration [used to bind data]
    /// </summary>
    public string TimeSeriesKey { get; } = Guid.NewGuid().ToString();

    public required ReportDataSource DataSource { get; init; }

    public required ReportTimeSeriesDescription Metadata { get; init; }

    /// <summary>
    /// A negative value marks raw values. Any other value makes the renderer treat the series as
    /// aggregated and label it by AggregationMethodType.
    /// </summary>
    public required int AggregationIndex { get; init; }

    public string Name { get; init; } = null!;

    public string Description { get; init; } = null!;
        
    public string Path { get; init; } = null!;

    public bool IncludeDate { get; init; }

    public ReportTimeSeriesDisplayValueType DisplayValueType { get; init; }

    public bool IncludeDataComment { get; init; }

    public bool IncludeDataValidity { get; init; }

    public bool IncludeDataQuality { get; init; }

    public bool IncludePreviousData { get; set; }

    public bool IncludeNextData { get; set; }

    public bool IncludeTimeSeriesInfos { get; set; }

    public CellDataFormat CellDataFormat { get; init; }

    /// <summary>
    /// Required, so every object initializer must set it even though a default is given.
    /// </summary>
    public required IEnumerable<ReportTimeSeriesDataSample> Values { get; init; } = [];

    public ReportAggregationMethodType? AggregationMethodType { get; init; }

    public int NumberOfColumnsUsed
    {
        get
        {
            // Counts the value columns and adds one for each included date, validity, quality or
            // comment column. For example, Both with a date and quality gives 2 + 1 + 1 = 4, and
            // None with only a date gives 1.
            var numberOfColumns = DisplayValueType switch
                                  {
                                      ReportTimeSeriesDisplayValueType.Confident or ReportTimeSeriesDisplayValueType.Original => 1,
                                      ReportTimeSeriesDisplayValueType.Both                                                  => 2,
                                      _                                                                                      => 0,
                                  };

            if (IncludeDate) numberOfColumns++;

            if (IncludeDataValidity) numberOfColumns++;

            if (IncludeDataQuality) numberOfColumns++;

            if (IncludeDataComment) numberOfColumns++;

            return numberOfColumns;
        }
    }
}
