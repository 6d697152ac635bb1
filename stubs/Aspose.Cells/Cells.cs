// Stand-in for Aspose.Cells (paid spreadsheet library, not available here): cells, merges, widths and styles.
using System.Globalization;
using System.Text.RegularExpressions;

namespace Aspose.Cells;

/// <summary>The cells of a sheet, its merged areas and its column widths (in characters).</summary>
public class Cells
{
    private readonly SortedDictionary<(int Row, int Column), Cell> cells = new();

    internal List<(int Row, int Column, int Rows, int Columns)> Merges { get; } = new();

    internal SortedDictionary<int, double> ColumnWidths { get; } = new();

    /// <summary>The cell at that place, made empty on first use.</summary>
    public Cell this[int row, int column] =>
        cells.TryGetValue((row, column), out Cell? cell) ? cell : cells[(row, column)] = new Cell(row, column);

    /// <summary>Cells by row, then column.</summary>
    internal IEnumerable<Cell> All => cells.Values;

    /// <summary>The last row (column) holding a value, or -1.</summary>
    internal int MaxDataRow => cells.Values.Where(c => c.Value is not null).Max(c => (int?)c.Row) ?? -1;

    internal int MaxDataColumn => cells.Values.Where(c => c.Value is not null).Max(c => (int?)c.Column) ?? -1;

    public void Clear()
    {
        cells.Clear();
        Merges.Clear();
    }

    public void SetColumnWidth(int column, double width) => ColumnWidths[column] = width;

    /// <summary>Merges the area into one cell shown by its top-left cell; a single cell is no merge.</summary>
    public void Merge(int firstRow, int firstColumn, int totalRows, int totalColumns)
    {
        if (totalRows * totalColumns > 1)
            Merges.Add((firstRow, firstColumn, totalRows, totalColumns));
    }

    /// <summary>Removes the merged areas overlapping the area.</summary>
    public void UnMerge(int firstRow, int firstColumn, int totalRows, int totalColumns) =>
        Merges.RemoveAll(m => m.Row < firstRow + totalRows && firstRow < m.Row + m.Rows && m.Column < firstColumn + totalColumns && firstColumn < m.Column + m.Columns);

    /// <summary>The merged area holding that place, or one with no rows.</summary>
    internal (int Row, int Column, int Rows, int Columns) MergeAt(int row, int column) =>
        Merges.FirstOrDefault(m => row >= m.Row && row < m.Row + m.Rows && column >= m.Column && column < m.Column + m.Columns);
}

/// <summary>A cell: its value (text, number as double, date, boolean or none), its style and a template's formula.</summary>
public class Cell
{
    private object? value;

    internal Cell(int row, int column) => (Row, Column) = (row, column);

    internal int Row { get; }

    internal int Column { get; }

    /// <summary>A formula read from a template (without "="); setting a value drops it.</summary>
    internal string? Formula { get; set; }

    internal Style Style { get; private set; } = new();

    public object? Value
    {
        get => value;
        set
        {
            this.value = value is float or int or long or short or byte or decimal or uint or ulong or ushort or sbyte
                ? Convert.ToDouble(value, CultureInfo.InvariantCulture)
                : value;
            Formula = null;
        }
    }

    /// <summary>Keeps a formula's computed result, and the formula.</summary>
    internal void SetResult(object? result) => value = result;

    public Cell PutValue(object? value)
    {
        Value = value;
        return this;
    }

    /// <summary>A copy of the style; hand it back changed with <see cref="SetStyle"/>.</summary>
    public Style GetStyle() => Style.Clone();

    public void SetStyle(Style style) => Style = style.Clone();

    /// <summary>Excel's lower-case m is the month unless it follows hours or comes before seconds.</summary>
    private static readonly Regex ExcelDatePattern = new("(?<![hH][^a-zA-Z]*)m+(?![^a-zA-Z]*s)");

    /// <summary>
    /// The value as shown: a date or number through the custom format where .NET reads it alike
    /// (Excel's AM/PM is .NET's tt, its month m is .NET's M), otherwise its plain text in the culture.
    /// </summary>
    internal string GetText(CultureInfo culture)
    {
        string? format = Style.Custom;
        bool simple = !string.IsNullOrEmpty(format) && format != "General" && format.IndexOfAny(['[', '"', '\\', '_', '*', '@', ';']) < 0;
        try
        {
            return value switch
            {
                DateTime date when simple => date.ToString(ExcelDatePattern.Replace(format!.Replace("AM/PM", "tt"), m => m.Value.ToUpperInvariant()), culture),
                double number when simple && double.IsFinite(number) => number.ToString(format, culture),
                bool flag => flag ? "TRUE" : "FALSE",
                _ => Convert.ToString(value, culture) ?? string.Empty,
            };
        }
        catch (FormatException)
        {
            return Convert.ToString(value, culture) ?? string.Empty;
        }
    }
}

/// <summary>A cell's look: its custom number format (an Excel format code) and font.</summary>
public class Style
{
    public string? Custom { get; set; }

    public Font Font { get; private set; } = new();

    internal Style Clone() => new() { Custom = Custom, Font = new Font { IsBold = Font.IsBold } };
}

public class Font
{
    public bool IsBold { get; set; }
}
