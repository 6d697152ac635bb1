// Stand-in for Aspose.Cells (paid spreadsheet library, not available here): the cells' shown text written
// as csv (own code) or as pdf (through PdfPig, with the standard Courier font).
using System.Globalization;
using System.Text;
using Stubs;
using UglyToad.PdfPig.Fonts.Standard14Fonts;

namespace Aspose.Cells;

internal static class TextFiles
{
    /// <summary>The first sheet, one line per row up to the last one holding a value, comma separated (RFC 4180).</summary>
    internal static void SaveCsv(Workbook workbook, Stream stream)
    {
        using StreamWriter writer = new(stream, new UTF8Encoding(false), leaveOpen: true) { NewLine = "\r\n" };
        foreach (Worksheet sheet in workbook.Worksheets.Take(1))
        {
            int columns = sheet.Cells.MaxDataColumn + 1;
            foreach (var row in Rows(sheet, workbook.Settings.CultureInfo))
            {
                string[] texts = Enumerable.Repeat(string.Empty, columns).ToArray();
                foreach ((int column, string text) in row)
                    texts[column] = text.IndexOfAny([',', '"', '\r', '\n']) < 0 ? text : "\"" + text.Replace("\"", "\"\"") + "\"";
                writer.WriteLine(string.Join(",", texts));
            }
        }
    }

    /// <summary>
    /// Each sheet from a new A4 page: its name, then a line per row, each text at its column's place (widths in characters);
    /// a row too wide for the page goes on over more lines, broken between cells (a text too long for a line is cut).
    /// </summary>
    internal static void SavePdf(Workbook workbook, Stream stream)
    {
        const double FontSize = 8, Margin = 36, A4Width = 595;
        int perLine = (int)((A4Width - 2 * Margin) / (0.6 * FontSize));
        TextPdf.Write(stream, workbook.Worksheets.Select(sheet => Lines(sheet, workbook.Settings.CultureInfo, perLine)), Standard14Font.Courier, FontSize, lineHeight: 10, Margin);
    }

    private static List<string> Lines(Worksheet sheet, CultureInfo culture, int perLine)
    {
        int[] starts = new int[sheet.Cells.MaxDataColumn + 1];
        for (int column = 1; column < starts.Length; column++)
            starts[column] = starts[column - 1] + (int)Math.Round(sheet.Cells.ColumnWidths.GetValueOrDefault(column - 1, 8.43));
        List<string> lines = [sheet.Name, string.Empty];
        foreach (var row in Rows(sheet, culture))
        {
            StringBuilder line = new();
            int shift = 0;
            foreach ((int column, string text) in row)
            {
                int at = Math.Max(line.Length == 0 ? 0 : line.Length + 1, starts[column] - shift);
                if (at > 0 && at + text.Length > perLine)
                {
                    if (line.Length > 0)
                        AddWrapped(line.ToString());
                    (line, shift, at) = (new(), starts[column], 0);
                }

                line.Append(' ', at - line.Length).Append(text);
            }

            AddWrapped(line.ToString());
        }

        return lines;

        void AddWrapped(string line)
        {
            for (int start = 0; start == 0 || start < line.Length; start += perLine)
                lines.Add(line.Substring(start, Math.Min(perLine, line.Length - start)));
        }
    }

    /// <summary>Rows 0 to the last holding a value, each with its valued cells' (column, shown text).</summary>
    private static IEnumerable<List<(int Column, string Text)>> Rows(Worksheet sheet, CultureInfo culture)
    {
        var rows = sheet.Cells.All.Where(c => c.Value is not null).ToLookup(c => c.Row);
        for (int row = 0, last = sheet.Cells.MaxDataRow; row <= last; row++)
            yield return rows[row].Select(c => (c.Column, c.GetText(culture))).ToList();
    }
}
