// Stand-in for Aspose.Cells (paid spreadsheet library, not available here): xlsx, xlsm and xls files and
// formula computing, handed on to NPOI.
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.SS.Util;
using NPOI.XSSF.UserModel;

namespace Aspose.Cells;

/// <summary>
/// Moves a workbook between these cell classes and NPOI: Load fills new sheets from a file, while
/// Save and Calculate each first build a fresh NPOI workbook through Build. Only values, formulas,
/// number formats, bold and merged areas are carried over, and column widths only on saving, unlike
/// Aspose.Cells, which also keeps widths, fonts, colours, borders and alignment.
/// </summary>
internal static class NpoiFile
{
    /// <summary>Reads each sheet's values (formulas with their last results), number formats, bold and merges.</summary>
    internal static void Load(Workbook workbook, Stream stream)
    {
        stream.Position = 0;
        using IWorkbook source = WorkbookFactory.Create(stream);
        for (int i = 0; i < source.NumberOfSheets; i++)
        {
            ISheet sheet = source.GetSheetAt(i);
            Worksheet target = workbook.Worksheets.Add(sheet.SheetName);
            for (int r = sheet.FirstRowNum; r <= sheet.LastRowNum; r++)
            {
                foreach (ICell c in sheet.GetRow(r)?.Cells ?? [])
                {
                    Cell cell = target.Cells[c.RowIndex, c.ColumnIndex];
                    cell.Value = ReadValue(c);
                    cell.Formula = c.CellType == CellType.Formula ? c.CellFormula : null;
                    string format = c.CellStyle.GetDataFormatString();
                    cell.Style.Custom = format == "General" ? null : format;
                    cell.Style.Font.IsBold = c.CellStyle.GetFont(source).IsBold;
                }
            }

            foreach (CellRangeAddress m in sheet.MergedRegions)
                target.Cells.Merge(m.FirstRow, m.FirstColumn, m.LastRow - m.FirstRow + 1, m.LastColumn - m.FirstColumn + 1);
        }
    }

    internal static void Save(Workbook workbook, Stream stream, bool xls, bool macroEnabled)
    {
        using IWorkbook target = Build(workbook, xls, macroEnabled);
        target.Write(stream, true);
    }

    /// <summary>Computes each formula with NPOI's evaluator and keeps the result as the cell's value.</summary>
    internal static void Calculate(Workbook workbook, bool ignoreError)
    {
        if (!workbook.Worksheets.SelectMany(s => s.Cells.All).Any(c => c.Formula is not null))
            return;
        using IWorkbook target = Build(workbook, xls: false, macroEnabled: false);
        // Formulas are computed by NPOI's evaluator on a rebuilt copy, not by Aspose.Cells' own
        // engine, so a function NPOI lacks throws here, which ignoreError swallows and which
        // otherwise escapes.
        IFormulaEvaluator evaluator = target.GetCreationHelper().CreateFormulaEvaluator();
        foreach (Worksheet sheet in workbook.Worksheets)
        {
            foreach (Cell cell in sheet.Cells.All.Where(c => c.Formula is not null))
            {
                try
                {
                    ICell c = target.GetSheet(sheet.Name).GetRow(cell.Row).GetCell(cell.Column);
                    evaluator.EvaluateFormulaCell(c);
                    cell.SetResult(ReadValue(c));
                }
                catch (Exception) when (ignoreError)
                {
                }
            }
        }
    }

    /// <summary>A cell's value, or a formula's last result: text, double, date (for a date format), boolean or error text.</summary>
    private static object? ReadValue(ICell c) => (c.CellType == CellType.Formula ? c.CachedFormulaResultType : c.CellType) switch
    {
        CellType.Numeric when DateUtil.IsCellDateFormatted(c) => c.DateCellValue,
        CellType.Numeric => c.NumericCellValue,
        CellType.String => c.StringCellValue,
        CellType.Boolean => c.BooleanCellValue,
        CellType.Error => FormulaError.ForInt(c.ErrorCellValue).String,
        _ => null,
    };

    private static IWorkbook Build(Workbook workbook, bool xls, bool macroEnabled)
    {
        IWorkbook target = xls ? new HSSFWorkbook() : new XSSFWorkbook(macroEnabled ? XSSFWorkbookType.XLSM : XSSFWorkbookType.XLSX);
        Dictionary<(string?, bool), ICellStyle> styles = new();
        foreach (Worksheet sheet in workbook.Worksheets)
        {
            ISheet s = target.CreateSheet(sheet.Name);
            foreach ((int column, double width) in sheet.Cells.ColumnWidths)
                s.SetColumnWidth(column, (int)(Math.Min(width, 255) * 256));
            foreach (Cell cell in sheet.Cells.All)
            {
                string? format = cell.Style.Custom ?? (cell.Value is DateTime ? "m/d/yy h:mm" : null);
                bool bold = cell.Style.Font.IsBold;
                if (cell.Value is null && cell.Formula is null && format is null && !bold)
                    continue;
                ICell c = (s.GetRow(cell.Row) ?? s.CreateRow(cell.Row)).CreateCell(cell.Column);
                if (cell.Formula is not null)
                    c.SetCellFormula(cell.Formula);
                switch (cell.Value)
                {
                    case DateTime date: c.SetCellValue(date); break;
                    case double number: c.SetCellValue(number); break;
                    case bool flag: c.SetCellValue(flag); break;
                    case { } other: c.SetCellValue(Convert.ToString(other, workbook.Settings.CultureInfo)); break;
                }

                if (format is null && !bold)
                    continue;
                if (!styles.TryGetValue((format, bold), out ICellStyle? style))
                {
                    styles[(format, bold)] = style = target.CreateCellStyle();
                    if (format is not null)
                        style.DataFormat = target.CreateDataFormat().GetFormat(format);
                    if (bold)
                    {
                        IFont font = target.CreateFont();
                        font.IsBold = true;
                        style.SetFont(font);
                    }
                }

                c.CellStyle = style;
            }

            foreach ((int row, int column, int rows, int columns) in sheet.Cells.Merges)
                s.AddMergedRegion(new CellRangeAddress(row, row + rows - 1, column, column + columns - 1));
        }

        return target;
    }
}
