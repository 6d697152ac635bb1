/*
 * Turns time-series data into a workbook built from a template, with each series laid out as a
 * vertical block of columns beside the others on one data worksheet, plus a header worksheet.
 * RenderReportAsync runs the whole sequence: sheet header, FillWorksheet, header sheet, column
 * sizing, formula calculation and saving to bytes. FillWorksheet walks the series left to right
 * with a running column index. For each series, AppendDescription and AppendDataHeader move a
 * shared row index forward by ref, so AppendData starts below them. Within a data row, each helper
 * writes one cell and moves a by-ref column index right, in the same order as the header labels.
 */
using Aspose.Cells;
using Lordetro.Em2s.Application.Reporting;

namespace Lordetro.Em2s.Application.Reporting.User
{
    internal class ReportTimeSeriesInColumnRender : ReportTimeSeriesRender
    {
        public ReportTimeSeriesInColumnRender(ReportRenderParameter reportRenderParameter, Dictionary<string, DateTime[]> timeStampsMap, List<ReportBuildTimeSeries> timeSeries, byte[] template, SaveFormat saveFormat, FiniteIntervalTime period)
            : base(reportRenderParameter, timeStampsMap, timeSeries, template, saveFormat, period)
        {
        }

        public async Task<byte[]> RenderReportAsync(ReportRenderParameter parameters, CancellationToken cancellationToken = default)
        {
            // Checked first because Culture and IsCompatibleV1 are read from it below.
            _ = ValidationHelper.IsNotNull(parameters, nameof(parameters));

            Workbook wb = CreateWorkbookFromTemplate(parameters.Culture);

            // Worksheets
            Worksheet wsData = CreateOrClearWorksheet(wb, ReportConstants.Worksheet.Names.DataWorksheetName);
            // Case-insensitive map of the sheets to size at the end; null entries are skipped in
            // that loop.
            Dictionary<string, Worksheet> worksheets = new(StringComparer.OrdinalIgnoreCase)
            {
                [ReportConstants.Worksheet.Names.DataWorksheetName] = wsData
            };

            // Header to create a new line
            ApplyWorksheetHeader(wsData, Period, parameters.IsCompatibleV1);

            // Fill sheet
            FillWorksheet(wsData, parameters.IsCompatibleV1, cancellationToken);

            // The header sheet is created only after the data sheet is filled, and always gets the
            // compatible-form header whatever IsCompatibleV1 says.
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
        /// Places the series side by side, with timeSeriesColumnIndex as the first free column.
        /// Every series starts at the same data start row.
        /// </summary>
        private void FillWorksheet(Worksheet dataWorksheet, bool isCompatibleV1, CancellationToken cancellationToken)
        {
            int timeSeriesColumnIndex = 0;
            foreach (ReportBuildTimeSeries buildTimeSeries in BuildTimeSeries)
            {
                foreach (ReportTimeSeriesRendererContext timeSeries in buildTimeSeries.GetTimeSeries())
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    // Reset for each series, because series are placed across the sheet, not
                    // stacked, so each begins at the top.
                    int nextRowIndex = isCompatibleV1 ? ReportConstants.Worksheet.Data.StartRowV1 : ReportConstants.Worksheet.Data.StartRow;

                    // The data is too long to be written in one worksheet
                    if (timeSeriesColumnIndex + timeSeries.NumberOfColumnsUsed > ReportRenderParameter.MaxWorksheetColumnLimitation)
                    {
                        // Stops only the inner loop; the outer loop moves on to the next build
                        // series, where the same check is made for its first series.
                        break;
                    }

                    // A series with no data source writes nothing but still reserves its columns,
                    // so the following series keep their positions.
                    if (timeSeries.DataSource is null)
                    {
                        timeSeriesColumnIndex += timeSeries.NumberOfColumnsUsed;
                        continue;
                    }

                    // Order matters: the description and header calls advance nextRowIndex by ref,
                    // and AppendData begins on the row they leave.
                    AppendDescription(dataWorksheet, isCompatibleV1, timeSeries, timeSeriesColumnIndex, ref nextRowIndex);

                    AppendDataHeader(dataWorksheet, timeSeries, timeSeriesColumnIndex, ref nextRowIndex);

                    AppendData(dataWorksheet, timeSeries, timeSeriesColumnIndex, nextRowIndex, cancellationToken);

                    timeSeriesColumnIndex += timeSeries.NumberOfColumnsUsed;
                }
            }
        }

        /// <summary>
        /// Writes the comment as the last cell of the row and moves the column one step right.
        /// </summary>
        private static void AppendDataCommentIfNeeded(Worksheet dataWorksheet, ReportTimeSeriesRendererContext timeSeries, int nextRowIndex, ref int timeSeriesColumnIndex, ReportTimeSeriesDataSample dataSample)
        {
            if (timeSeries.IncludeDataComment)
            {
                dataWorksheet.Cells[nextRowIndex, timeSeriesColumnIndex++].PutValue(dataSample.Comment);
            }
        }

        /// <summary>
        /// Writes the series title above its header. In compatible form it uses one row, otherwise
        /// two (bold name, then path). It moves nextRowIndex past them.
        /// </summary>
        private static void AppendDescription(Worksheet dataWorksheet, bool isCompatibleV1, ReportTimeSeriesRendererContext timeSeries, int nextColumnIndex, ref int nextRowIndex)
        {
            // The title is never placed in column 0; a series starting there writes its title from
            // column 1.
            int startColumn = nextColumnIndex == 0 ? 1 : nextColumnIndex;
            Cell cell = dataWorksheet.Cells[nextRowIndex++, startColumn];

            if (isCompatibleV1)
            {
                // Only the compatible form rewrites the path, e.g. "A\B" becomes "A > B", in a
                // single cell.
                string nodePath = timeSeries.Path.Replace("\\", " > ");
                cell.PutValue(nodePath);
            }
            else
            {
                // Bold name on the first row; the unmodified path goes on the next row.
                Style style = cell.GetStyle();
                style.Font.IsBold = true;
                cell.SetStyle(style);

                cell.PutValue(timeSeries.Name);

                dataWorksheet.Cells[nextRowIndex++, startColumn].PutValue(timeSeries.Path);
            }

        }

        /// <summary>
        /// Writes one row per enumerated timestamp, from nextRowIndex down, then merges the title
        /// rows across the series' columns.
        /// </summary>
        private void AppendData(Worksheet dataWorksheet, ReportTimeSeriesRendererContext timeSeries, int nextColumnIndex, int nextRowIndex, CancellationToken cancellationToken)
        {
            foreach ((DateTime time, ReportTimeSeriesDataSample? dataSample) in EnumerateSamples(timeSeries))
            {
                cancellationToken.ThrowIfCancellationRequested();

                // Each row restarts at the series' first column. The helpers then move right one
                // cell per field they write.
                int timeSeriesColumnIndex = nextColumnIndex;
                AppendDateIfNeeded(dataWorksheet, timeSeries, nextRowIndex, ref timeSeriesColumnIndex, time);

                // A null sample leaves only the date cell (if enabled), but the row still advances
                // so rows stay aligned with the timestamps.
                if (dataSample is null)
                {
                    nextRowIndex++;
                    continue;
                }

                AppendDataValue(dataWorksheet, timeSeries, nextRowIndex, dataSample, ref timeSeriesColumnIndex);

                AppendDataValidityIfNeeded(dataWorksheet, timeSeries, nextRowIndex, ref timeSeriesColumnIndex, dataSample);

                AppendDataQualityIfNeeded(dataWorksheet, timeSeries, nextRowIndex, ref timeSeriesColumnIndex, dataSample);

                AppendDataCommentIfNeeded(dataWorksheet, timeSeries, nextRowIndex, ref timeSeriesColumnIndex, dataSample);

                nextRowIndex++;
            }

            // Mirrors AppendDescription's shift off column 0, so the merge ends at the same column
            // either way. A 3-column series at column 0 merges columns 1–2. The same series at
            // column 3 merges columns 3–5.
            int startColumn = nextColumnIndex == 0 ? 1 : nextColumnIndex;
            int mergeCount = nextColumnIndex == 0 ? timeSeries.NumberOfColumnsUsed - 1 : timeSeries.NumberOfColumnsUsed;
            // Recomputed from the constants, so it must match the start row that FillWorksheet
            // gave AppendDescription.
            int rowIndex = ReportRenderParameter.IsCompatibleV1 ? ReportConstants.Worksheet.Data.StartRowV1 : ReportConstants.Worksheet.Data.StartRow;

            // For example, a one-column series at column 0 gives 0, and nothing is merged.
            if (mergeCount <= 0)
            {
                return;
            }

            // Any existing merge in that range is removed before merging again.
            dataWorksheet.Cells.UnMerge(rowIndex, startColumn, 1, mergeCount);
            dataWorksheet.Cells.Merge(rowIndex, startColumn, 1, mergeCount);

            // In the non-compatible form the path sits on the second title row and is merged the
            // same way.
            if (!ReportRenderParameter.IsCompatibleV1)
            {
                dataWorksheet.Cells.UnMerge(rowIndex + 1, startColumn, 1, mergeCount);
                dataWorksheet.Cells.Merge(rowIndex + 1, startColumn, 1, mergeCount);
            }
        }

        /// <summary>
        /// Writes the confident value, the original value, or both, each in its own cell, moving
        /// the column index right per cell.
        /// </summary>
        private void AppendDataValue(Worksheet dataWorksheet, ReportTimeSeriesRendererContext timeSeries, int nextRowIndex, ReportTimeSeriesDataSample dataSample, ref int timeSeriesColumnIndex)
        {
            if (timeSeries.DisplayValueType == ReportTimeSeriesDisplayValueType.None)
            {
                return;
            }

            void appendValue(double? value, ref int columnIndex)
            {
                Cell dataValueCell = dataWorksheet.Cells[nextRowIndex, columnIndex++];
                // A null value becomes the localized missing-sample text instead of a number.
                _ = dataValueCell.PutValue(value.HasValue ? value.Value : GetResource("MissingSample"));

                // A custom number format is applied only when the series defines a non-empty one.
                if (string.IsNullOrEmpty(timeSeries.CellDataFormat?.CustomFormat))
                {
                    return;
                }

                Style style = dataValueCell.GetStyle();
                style.Custom = timeSeries.CellDataFormat.CustomFormat;
                dataValueCell.SetStyle(style);
            }

            if (timeSeries.DisplayValueType == ReportTimeSeriesDisplayValueType.None)
            {
                return;
            }

            // The checks are bitwise, so a value with both flags writes the confident cell first,
            // then the original. This matches the header's final-then-raw order.
            if ((timeSeries.DisplayValueType & ReportTimeSeriesDisplayValueType.Confident) != 0)
            {
                // IsMissing forces the missing text even if Value holds a number.
                appendValue(dataSample.IsMissing ? null : dataSample.Value, ref timeSeriesColumnIndex);
            }

            if ((timeSeries.DisplayValueType & ReportTimeSeriesDisplayValueType.Original) != 0)
            {
                appendValue(dataSample.OriginalValue, ref timeSeriesColumnIndex);
            }
        }

        /// <summary>
        /// The timestamp is converted into the report's time zone and formatted for the report
        /// culture. It takes the next cell only when dates are included.
        /// </summary>
        private void AppendDateIfNeeded(Worksheet dataWorksheet, ReportTimeSeriesRendererContext timeSeries, int nextRowIndex, ref int timeSeriesColumnIndex, DateTime time)
        {
            if (!timeSeries.IncludeDate)
            {
                return;
            }

            Cell timestampCell = dataWorksheet.Cells[nextRowIndex, timeSeriesColumnIndex++];
            ApplyDateTimeFormat(timestampCell, ReportRenderParameter.Culture!);
            timestampCell.PutValue(TimeZoneInfo.ConvertTime(time, ReportRenderParameter.TimeZoneInfo));
        }

        /// <summary>
        /// The localized label is looked up with a key built from the sample's Quality.
        /// </summary>
        private void AppendDataQualityIfNeeded(Worksheet dataWorksheet, ReportTimeSeriesRendererContext timeSeries, int nextRowIndex, ref int timeSeriesColumnIndex, ReportTimeSeriesDataSample dataSample)
        {
            if (!timeSeries.IncludeDataQuality)
            {
                return;
            }

            string sampleQuality = GetResource($"DataSampleQuality_{dataSample.Quality}");
            dataWorksheet.Cells[nextRowIndex, timeSeriesColumnIndex++].PutValue(sampleQuality);
        }

        /// <summary>
        /// The localized label is looked up with a key built from the sample's ValidityStatus.
        /// </summary>
        private void AppendDataValidityIfNeeded(Worksheet dataWorksheet, ReportTimeSeriesRendererContext timeSeries, int nextRowIndex, ref int timeSeriesColumnIndex, ReportTimeSeriesDataSample dataSample)
        {
            if (!timeSeries.IncludeDataValidity)
            {
                return;
            }

            string validityStatusValue = GetResource($"DataSampleValidityStatus_{dataSample.ValidityStatus}");
            dataWorksheet.Cells[nextRowIndex, timeSeriesColumnIndex++].PutValue(validityStatusValue);
        }

        /// <summary>
        /// Writes one row of column labels in the same order the data helpers fill cells, then
        /// moves nextRowIndex down one row.
        /// </summary>
        private void AppendDataHeader(Worksheet dataWorksheet, ReportTimeSeriesRendererContext timeSeries, int nextColumnIndex, ref int nextRowIndex)
        {
            if (timeSeries.IncludeDate)
            {
                // Unlike the title, the label row does start at column 0 when the series does.
                _ = dataWorksheet.Cells[nextRowIndex, nextColumnIndex++].PutValue(GetResource("TimestampReportColumn"));
            }

            // Matches exact values only; any other value adds no value label.
            switch (timeSeries.DisplayValueType)
            {
                case ReportTimeSeriesDisplayValueType.Both:
                    _ = dataWorksheet.Cells[nextRowIndex, nextColumnIndex++].PutValue(GetResource("FinalDataReportColumn"));
                    _ = dataWorksheet.Cells[nextRowIndex, nextColumnIndex++].PutValue(GetResource("RawDataReportColumn"));
                    break;

                case ReportTimeSeriesDisplayValueType.Confident:
                    _ = dataWorksheet.Cells[nextRowIndex, nextColumnIndex++].PutValue(GetResource("FinalDataReportColumn"));
                    break;

                case ReportTimeSeriesDisplayValueType.Original:
                    _ = dataWorksheet.Cells[nextRowIndex, nextColumnIndex++].PutValue(GetResource("RawDataReportColumn"));
                    break;
            }

            if (timeSeries.IncludeDataValidity)
            {
                dataWorksheet.Cells[nextRowIndex, nextColumnIndex++].PutValue(GetResource("ValidationReportColumn"));
            }

            if (timeSeries.IncludeDataQuality)
            {
                _ = dataWorksheet.Cells[nextRowIndex, nextColumnIndex++].PutValue(GetResource("QualityReportColumn"));
            }

            if (timeSeries.IncludeDataComment)
            {
                // The comment label is last, so the column is not advanced.
                _ = dataWorksheet.Cells[nextRowIndex, nextColumnIndex].PutValue(GetResource("CommentReportColumn"));
            }

            nextRowIndex++;
        }
    }
}
