// Stand-in for Aspose.Cells (paid spreadsheet library, not available here): the workbook and its sheets.
// Files are read and written through NPOI (xlsx, xlsm, xls), own code (ods, csv) and PdfPig (pdf).
using System.Collections;
using System.Globalization;

namespace Aspose.Cells;

public enum SaveFormat { Auto, Xlsx, Xlsm, Excel97To2003, Csv, Ods, Pdf }

/// <summary>A workbook of named sheets.</summary>
public class Workbook
{
    /// <summary>A new workbook holding one empty sheet, "Sheet1".</summary>
    public Workbook()
    {
        Worksheets = new WorksheetCollection(this);
        Worksheets.Add("Sheet1");
    }

    /// <summary>Loads an xlsx, xlsm, xls or ods file, told apart by their content.</summary>
    public Workbook(Stream stream)
    {
        Worksheets = new WorksheetCollection(this);
        using MemoryStream content = new();
        stream.CopyTo(content);
        if (OdsFile.IsOds(content.ToArray()))
            OdsFile.Load(this, content);
        else
            NpoiFile.Load(this, content);
    }

    public WorkbookSettings Settings { get; } = new();

    public WorksheetCollection Worksheets { get; }

    /// <summary>Computes a template's formulas into their cells' values; with ignoreError a failing one keeps its last value.</summary>
    public void CalculateFormula(bool ignoreError) => NpoiFile.Calculate(this, ignoreError);

    /// <summary>Writes the workbook as a file of that format (Csv: the first sheet only).</summary>
    public void Save(Stream stream, SaveFormat saveFormat)
    {
        if (saveFormat is SaveFormat.Csv)
            TextFiles.SaveCsv(this, stream);
        else if (saveFormat is SaveFormat.Pdf)
            TextFiles.SavePdf(this, stream);
        else if (saveFormat is SaveFormat.Ods)
            OdsFile.Save(this, stream);
        else
            NpoiFile.Save(this, stream, saveFormat is SaveFormat.Excel97To2003, saveFormat is SaveFormat.Xlsm);
    }
}

public class WorkbookSettings
{
    /// <summary>The culture values are shown in (csv, ods and pdf text, column fitting).</summary>
    public CultureInfo CultureInfo { get; set; } = CultureInfo.CurrentCulture;
}

/// <summary>The sheets of a workbook, in order; names are matched ignoring case.</summary>
public class WorksheetCollection : IEnumerable<Worksheet>
{
    private readonly Workbook workbook;
    private readonly List<Worksheet> sheets = new();

    internal WorksheetCollection(Workbook workbook) => this.workbook = workbook;

    /// <summary>The sheet of that name, or null.</summary>
    public Worksheet? this[string name] => sheets.FirstOrDefault(s => s.Name.Equals(name, StringComparison.OrdinalIgnoreCase));

    /// <summary>Appends an empty sheet; a name in use (ignoring case) is refused.</summary>
    public Worksheet Add(string name)
    {
        if (this[name] is not null)
            throw new ArgumentException($"The workbook already has a sheet named '{name}'.", nameof(name));
        sheets.Add(new Worksheet(workbook, name));
        return sheets[^1];
    }

    public void Clear() => sheets.Clear();

    public IEnumerator<Worksheet> GetEnumerator() => sheets.GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}

public class Worksheet
{
    private readonly Workbook workbook;

    internal Worksheet(Workbook workbook, string name) => (this.workbook, Name) = (workbook, name);

    public string Name { get; }

    public Cells Cells { get; } = new();

    /// <summary>Sizes each column holding values to its longest shown line, leaving out cells merged across columns.</summary>
    public void AutoFitColumns()
    {
        foreach (var column in Cells.All.Where(c => c.Value is not null && Cells.MergeAt(c.Row, c.Column).Columns <= 1)
                     .GroupBy(c => c.Column, c => c.GetText(workbook.Settings.CultureInfo).Split('\n').Max(line => line.Length)))
            Cells.SetColumnWidth(column.Key, Math.Min(255, column.Max() + 2));
    }
}
