/*
 * Lays out the same report transposed: each series is a block of rows, with its name in column 0,
 * field labels in column 1 and one column per timestamp from column 2 on. RenderReportAsync
 * follows the same sequence as the column layout. It also passes the workbook and sheet map to
 * FillWorksheet so extra data sheets can be added and later sized. FillWorksheet stacks series
 * downward with a running row index and switches to a new sheet when the next block would pass the
 * limit. Within a column, each helper writes one cell and moves a by-ref row index down.
 */
using Aspose.Cells;
using Lordetro.Em2s.Application.Reporting;

namespace Lordetro.Em2s.Application.Reporting.User
{
    internal class ReportTimeSeriesInLineRender : ReportTimeSeriesRender
    {
        public ReportTimeSeriesInLineRender(ReportRenderParameter reportRenderParameter, Dictionary<string, DateTime[]> timeStampsMap, List<ReportBuildTimeSeries> timeSeries, byte[] template, SaveFormat saveFormat, FiniteIntervalTime period)
            : base(reportRenderParameter, timeStampsMap, timeSeries, template, saveFormat, period)
        {
        }

        public async Task<byte[]> RenderReportAsync(ReportRenderParameter parameters, CancellationToken cancellationToken = default)
        {
            _ = ValidationHelper.IsNotNull(parameters, nameof(parameters));

            Workbook wb = CreateWorkbookFromTemplate(parameters.Culture);

            // Worksheets
            Worksheet wsData = CreateOrClearWorksheet(wb, ReportConstants.Worksheet.Names.DataWorksheetName);
            // Besides the main data sheet, this map collects the extra data sheets added while
            // filling. All of them are sized at the end, and the map's count names each new sheet.
            Dictionary<string, Worksheet> worksheets = new(StringComparer.OrdinalIgnoreCase)
            {
                [ReportConstants.Worksheet.Names.DataWorksheetName] = wsData
            };

            // Header to create a new line
            ApplyWorksheetHeader(wsData, Period, parameters.IsCompatibleV1);

            // Fill sheet
            FillWorksheet(wb, wsData, parameters, worksheets, cancellationToken);

            // Added after filling, so it does not affect the count used to name extra data sheets.
            Worksheet wsHeader = CreateOrClearWorksheet(wb, ReportConstants.Worksheet.Names.HeaderWorksheetName);
            worksheets[ReportConstants.Worksheet.Names.HeaderWorksheetName] = wsHeader;

            // Header to create a new line
            ApplyWorksheetHeader(wsHeader, Period, true);

            // Fill sheet
            FillHeaderWorksheet(wsHeader, cancellationToken);

            // Resize
            foreach (Worksheet ws in worksheets.Values.Where(v => v != null))
            {
                // Column 0 is given a fixed width of 17 before auto-fit runs on the sheet.
                ws.Cells.SetColumnWidth(0, 17);
                ws.AutoFitColumns();
            }

            // Calculate
            wb.CalculateFormula(true);

            // Save in a The MemoryStream
            using MemoryStream ms = new();
            // The format comes from the base SaveFormat property, not from parameters.
            wb.Save(ms, SaveFormat);

            // No awaited work happens; the bytes are produced synchronously and wrapped in an
            // already completed task.
            return await Task.FromResult(ms.ToArray());
        }

        /// <summary>
        /// Writes the comment as the last cell of the column and moves the row one step down.
        /// </summary>
        private static void AppendDataCommentIfNeeded(Worksheet dataWorksheet, ReportTimeSeriesRendererContext timeSeriesData, int columnIndex, ref int rowIndex, ReportTimeSeriesDataSample dataSample)
        {
            if (timeSeriesData.IncludeDataComment)
            {
                dataWorksheet.Cells[rowIndex++, columnIndex].PutValue(dataSample.Comment);
            }
        }

        /// <summary>
        /// Only the bold name is written, in column 0 of the series' first row; unlike the column
        /// layout, no path is shown.
        /// </summary>
        private static void AppendDescription(Worksheet dataWorksheet, ReportTimeSeriesRendererContext timeSeriesData, int nextRowIndex)
        {
            // Name
            Cell cell = dataWorksheet.Cells[nextRowIndex, 0];
            Style style = cell.GetStyle();

            style.Font.IsBold = true;

            cell.SetStyle(style);
            cell.PutValue(timeSeriesData.Name);
        }

        /// <summary>
        /// Gives each enumerated timestamp its own column, from columnIndex rightwards.
        /// </summary>
        private void AppendData(Worksheet dataWorksheet, ReportTimeSeriesRendererContext timeSeries, int nextRowIndex, int columnIndex, CancellationToken cancellationToken)
        {
            foreach ((DateTime time, ReportTimeSeriesDataSample? dataSample) in EnumerateSamples(timeSeries))
            {
                cancellationToken.ThrowIfCancellationRequested();

                // Each column restarts at the series' first row, so the fields line up with the
                // labels in column 1.
                int rowIndex = nextRowIndex;
                AppendDateIfNeeded(dataWorksheet, timeSeries, columnIndex, ref rowIndex, time);

                // A null sample leaves only the date cell (if enabled), but the column still
                // advances so columns stay aligned with the timestamps.
                if (dataSample is null)
                {
                    columnIndex++;
                    continue;
                }

                AppendDataValue(dataWorksheet, timeSeries, columnIndex, ref rowIndex, dataSample);

                AppendDataValidityIfNeeded(dataWorksheet, timeSeries, columnIndex, ref rowIndex, dataSample);

                AppendDataQualityIfNeeded(dataWorksheet, timeSeries, columnIndex, ref rowIndex, dataSample);

                AppendDataCommentIfNeeded(dataWorksheet, timeSeries, columnIndex, ref rowIndex, dataSample);

                columnIndex++;
            }
        }

        private void AppendDataValue(Worksheet dataWorksheet, ReportTimeSeriesRendererContext timeSeriesData, int columnIndex, ref int rowIndex, ReportTimeSeriesDataSample dataSample)
        {
            // Writes a value, or the localized missing-sample text, then applies the series'
            // custom format when it has one.
            void AppendComputeValue(double? value, ref int row)
            {
                Cell dataValueCell = dataWorksheet.Cells[row++, columnIndex];
                _ = dataValueCell.PutValue(value.HasValue ? value.Value : GetResource("MissingSample"));

                if (!string.IsNullOrEmpty(timeSeriesData.CellDataFormat?.CustomFormat))
                {
                    Style style = dataValueCell.GetStyle();
                    style.Custom = timeSeriesData.CellDataFormat.CustomFormat;
                    dataValueCell.SetStyle(style);
                }
            }

            if (timeSeriesData.DisplayValueType == ReportTimeSeriesDisplayValueType.None)
            {
                return;
            }

            // With both flags the confident value goes above the original, matching the header's
            // final-then-raw order. IsMissing forces the missing text for the confident value.
            if ((timeSeriesData.DisplayValueType & ReportTimeSeriesDisplayValueType.Confident) != 0)
            {
                AppendComputeValue(dataSample.IsMissing ? null : dataSample.Value, ref rowIndex);
            }

            if ((timeSeriesData.DisplayValueType & ReportTimeSeriesDisplayValueType.Original) != 0)
            {
                AppendComputeValue(dataSample.OriginalValue, ref rowIndex);
            }
        }

        /// <summary>
        /// The timestamp is converted into the report's time zone and formatted for the report
        /// culture. It takes the first row of the block when dates are included.
        /// </summary>
        private void AppendDateIfNeeded(Worksheet dataWorksheet, ReportTimeSeriesRendererContext timeSeriesData, int columnIndex, ref int rowIndex, DateTime time)
        {
            if (!timeSeriesData.IncludeDate)
            {
                return;
            }

            Cell timestampCell = dataWorksheet.Cells[rowIndex++, columnIndex];
            ApplyDateTimeFormat(timestampCell, ReportRenderParameter.Culture!);
            timestampCell.PutValue(TimeZoneInfo.ConvertTime(time, ReportRenderParameter.TimeZoneInfo));
        }

        private void AppendDataQualityIfNeeded(Worksheet dataWorksheet, ReportTimeSeriesRendererContext timeSeriesData, int columnIndex, ref int rowIndex, ReportTimeSeriesDataSample dataSample)
        {
            if (!timeSeriesData.IncludeDataQuality)
            {
                return;
            }

            // The localized label is looked up with a key built from the sample's Quality.
            string sampleQuality = GetResource($"DataSampleQuality_{dataSample.Quality}");
            dataWorksheet.Cells[rowIndex++, columnIndex].PutValue(sampleQuality);
        }

        private void AppendDataValidityIfNeeded(Worksheet dataWorksheet, ReportTimeSeriesRendererContext timeSeriesData, int columnIndex, ref int rowIndex, ReportTimeSeriesDataSample dataSample)
        {
            if (!timeSeriesData.IncludeDataValidity)
            {
                return;
            }

            // The localized label is looked up with a key built from the sample's ValidityStatus.
            string validityStatusValue = GetResource($"DataSampleValidityStatus_{dataSample.ValidityStatus}");
            dataWorksheet.Cells[rowIndex++, columnIndex].PutValue(validityStatusValue);
        }

        /// <summary>
        /// Stacks every series from all builds downward, with nextRowIndex as the first free row on
        /// the current sheet.
        /// </summary>
        private void FillWorksheet(Workbook workbook, Worksheet dataWorksheet, ReportRenderParameter parameters, IDictionary<string, Worksheet> workSheetData, CancellationToken cancellationToken)
        {
            // The first series starts at row 2, below the header rows, on every data sheet.
            int nextRowIndex = 2;
            foreach (ReportTimeSeriesRendererContext timeSeriesData in BuildTimeSeries.SelectMany(timeSeries => timeSeries.GetTimeSeries()))
            {
                cancellationToken.ThrowIfCancellationRequested();

                // May replace dataWorksheet with a fresh sheet and reset nextRowIndex, so the
                // block is written there instead.
                dataWorksheet = CreateNewDataWorksheetIfNeeded(workbook, dataWorksheet, workSheetData, parameters, timeSeriesData, ref nextRowIndex);

                // A series with no data source writes nothing but reserves its rows, keeping later
                // series in place.
                if (timeSeriesData.DataSource is null)
                {
                    nextRowIndex += timeSeriesData.NumberOfColumnsUsed;
                    continue;
                }

                AppendDescription(dataWorksheet, timeSeriesData, nextRowIndex);

                // Labels go in column 1 and data from column 2, both starting on the series' first
                // row alongside the name.
                AppendDataHeader(dataWorksheet, timeSeriesData, 1, nextRowIndex);

                AppendData(dataWorksheet, timeSeriesData, nextRowIndex, 2, cancellationToken);

                // In this layout NumberOfColumnsUsed is the count of rows the block occupies.
                nextRowIndex += timeSeriesData.NumberOfColumnsUsed;
            }
        }

        /// <summary>
        /// Writes the labels down column nextColumnIndex in the order the data helpers fill rows.
        /// The row index is passed by value, so the caller's row is not moved.
        /// </summary>
        private void AppendDataHeader(Worksheet dataWorksheet, ReportTimeSeriesRendererContext timeSeries, int nextColumnIndex, int nextRowIndex)
        {
            if (timeSeries.IncludeDate)
            {
                _ = dataWorksheet.Cells[nextRowIndex++, nextColumnIndex].PutValue(GetResource("TimestampReportColumn"));
            }

            // Matches exact values only; any other value adds no value label.
            if (timeSeries.DisplayValueType == ReportTimeSeriesDisplayValueType.Both)
            {
                _ = dataWorksheet.Cells[nextRowIndex++, nextColumnIndex].PutValue(GetResource("FinalDataReportColumn"));
                _ = dataWorksheet.Cells[nextRowIndex++, nextColumnIndex].PutValue(GetResource("RawDataReportColumn"));
            }
            else if (timeSeries.DisplayValueType == ReportTimeSeriesDisplayValueType.Confident)
            {
                _ = dataWorksheet.Cells[nextRowIndex++, nextColumnIndex].PutValue(GetResource("FinalDataReportColumn"));
            }
            else if (timeSeries.DisplayValueType == ReportTimeSeriesDisplayValueType.Original)
            {
                _ = dataWorksheet.Cells[nextRowIndex++, nextColumnIndex].PutValue(GetResource("RawDataReportColumn"));
            }

            if (timeSeries.IncludeDataValidity)
            {
                _ = dataWorksheet.Cells[nextRowIndex++, nextColumnIndex].PutValue(GetResource("ValidationReportColumn"));
            }

            if (timeSeries.IncludeDataQuality)
            {
                _ = dataWorksheet.Cells[nextRowIndex++, nextColumnIndex].PutValue(GetResource("QualityReportColumn"));
            }

            if (timeSeries.IncludeDataComment)
            {
                _ = dataWorksheet.Cells[nextRowIndex, nextColumnIndex].PutValue(GetResource("CommentReportColumn"));
            }
        }

        /// <summary>
        /// Starts a new data sheet when the series block would end past the configured limit, and
        /// returns the sheet to write into.
        /// </summary>
        private Worksheet CreateNewDataWorksheetIfNeeded(Workbook workbook, Worksheet dataWorksheet, IDictionary<string, Worksheet> workSheetData, ReportRenderParameter parameters, ReportTimeSeriesRendererContext timeSeriesData, ref int nextRowIndex)
        {
            // Creates a new temporary worksheet if necessary
            if (nextRowIndex + timeSeriesData.NumberOfColumnsUsed > parameters.MaxWorksheetColumnLimitation)
            {
                // The map already holds the main data sheet, so the first extra sheet is
                // "Data_C1", the next "Data_C2", and so on.
                string newWorksheetName = $"Data_C{workSheetData.Count}";
                dataWorksheet = workbook.Worksheets.Add(newWorksheetName);

                // Registering the sheet gets it sized at the end and makes the next name differ.
                workSheetData.Add(newWorksheetName, dataWorksheet);
                // On the new sheet writing starts at row 2, below the header applied just below.
                nextRowIndex = 2;

                // Writing restarts at row 2 because the new sheet gets the same header as the main
                // data sheet.
                ApplyWorksheetHeader(dataWorksheet, Period, parameters.IsCompatibleV1);
            }

            return dataWorksheet;
        }
    }
}
