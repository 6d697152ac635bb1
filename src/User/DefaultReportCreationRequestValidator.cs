/*
 * Checks a report creation request before the report is built, throwing on the first rule it
 * breaks. Validate runs the request-level checks in order, then ValidateReportTimeSeries applies
 * the date rules to the individual time series.
 */
using System.Globalization;
using RallavikSystems.Em2s;
using Lordetro.Em2s.Application.Reporting;
using Lordetro.Em2s.Application.Reporting.User;

namespace Lordetro.Em2s.Application.Reporting.User;

internal class DefaultReportCreationRequestValidator
{
    #region Fields

    private readonly IReportTypeService reportTypeService;

    #endregion

    #region Constructors

    public DefaultReportCreationRequestValidator(IReportTypeService reportTypeService)
    {
        this.reportTypeService = reportTypeService;
    }

    #endregion

    #region Methods

    /// <summary>
    /// The time-series pass runs last because it dereferences TimeSeriesCollection, which the check
    /// just before it guarantees is non-null and non-empty.
    /// </summary>
    public void Validate(ReportCreationRequest request)
    {
        // Period
        _ = ValidationHelper.IsNotNull(request.Period, nameof(request.Period));

        // Language code
        _ = CultureInfo.GetCultureInfo(request.LanguageCode, predefinedOnly: true);

        // The culture lookup above throws CultureNotFoundException for a language code that is not
        // a predefined culture. A blank ReportTypeId skips the existence lookup entirely.
        if (!string.IsNullOrEmpty(request.ReportTypeId) && !reportTypeService.Exists(request.ReportTypeId))
        {
            throw new ReportTypeNotFoundException();
        }

        // Template validation
        if (request.Template is not null)
        {
            // Template and LibraryTemplateId are mutually exclusive; either one alone, or neither,
            // passes.
            if (request.LibraryTemplateId is not null)
            {
                throw new ArgumentException("The properties 'Template' and 'LibraryTemplateId' must not be set at the same time.");
            }
        }

        if (request.TimeSeriesCollection is null || request.TimeSeriesCollection.TimeSeries.Count == 0)
        {
            throw new ArgumentException($"The report {request.Name} ({request.ParentId} - {request.Description}) must have at least one associated time series.");
        }

        ValidateReportTimeSeries(request);
    }

    private static void ValidateReportTimeSeries(ReportCreationRequest request)
    {
        // Only the first series that has a data source must include the date; series with no data
        // source are skipped.
        bool isFirstTimeSeries = true;

        foreach (ReportTimeSeriesCreationRequest timeSeries in request.TimeSeriesCollection!.TimeSeries)
        {
            if (timeSeries.DataSource is null)
            {
                continue;
            }

            // This identifier check applies to every series with a data source, not only the
            // first.
            if (string.IsNullOrEmpty(timeSeries.DataSource.Id)) throw new InvalidOperationException($"The data source identifier could not be null on a report time series.");

            if (isFirstTimeSeries)
            {
                if (!IsFirstTimeSeriesIncludingDate(timeSeries))
                {
                    throw new ArgumentException("The first time series of the report must include date.");
                }

                // This can only fire when the first check passed through an aggregation whose
                // IncludeDate is set while the series' own IncludeDate is false. For example,
                // IncludeDate false, one aggregation including the date and a non-default
                // DisplayValueType throws here.
                if (IsFirstTimeSeriesWithValueButWithoutIncludingDate(timeSeries))
                {
                    throw new ArgumentException("The first time series of the report must include date when a type of value is defined.");
                }

                isFirstTimeSeries = false;
            }
        }
    }

    private static bool IsFirstTimeSeriesIncludingDate(ReportTimeSeriesCreationRequest firstTimeSeries)
    {
        // A null Aggregations list counts as no aggregation including the date.
        bool isDateInAggregations = firstTimeSeries.Aggregations?.Any(p => p.IncludeDate) ?? false;
        return isDateInAggregations || firstTimeSeries.IncludeDate;
    }

    private static bool IsFirstTimeSeriesWithValueButWithoutIncludingDate(ReportTimeSeriesCreationRequest firstTimeSeries)
        => firstTimeSeries.DisplayValueType != default && !firstTimeSeries.IncludeDate;

    #endregion
}
