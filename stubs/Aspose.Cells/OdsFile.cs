// Stand-in for Aspose.Cells (paid spreadsheet library, not available here): OpenDocument spreadsheets
// (.ods), read and written as a zip of mimetype, META-INF/manifest.xml and content.xml.
using System.Globalization;
using System.IO.Compression;
using System.Security;
using System.Text;
using System.Xml.Linq;
using static System.FormattableString;

namespace Aspose.Cells;

/// <summary>
/// Reads and writes OpenDocument spreadsheets by hand: Load takes each table's values and merged
/// areas from content.xml, and Save builds content.xml and the manifest as strings, then zips them
/// with the uncompressed mimetype entry first. Unlike Aspose.Cells, loading keeps no formulas,
/// number formats, bold or column widths, and saving writes no formulas. Each value is written with
/// its type and the text GetText gives it, but with no number style, so other programs may show the
/// raw number rather than the custom format.
/// </summary>
internal static class OdsFile
{
    private const string MimeType = "application/vnd.oasis.opendocument.spreadsheet";
    private const string Urn = "urn:oasis:names:tc:opendocument:xmlns:";
    private static readonly XNamespace Office = Urn + "office:1.0", Table = Urn + "table:1.0", Text = Urn + "text:1.0";

    /// <summary>An OpenDocument file opens with its mimetype entry, stored: name at byte 30, content at 38.</summary>
    internal static bool IsOds(byte[] content) =>
        content.Length > 38 + MimeType.Length && Encoding.ASCII.GetString(content, 30, 8 + MimeType.Length) == "mimetype" + MimeType;

    /// <summary>Reads each table's name, cell values (repeated rows and columns spread out) and merged areas.</summary>
    internal static void Load(Workbook workbook, Stream stream)
    {
        stream.Position = 0;
        using ZipArchive zip = new(stream, ZipArchiveMode.Read);
        using Stream content = zip.GetEntry("content.xml")!.Open();
        foreach (XElement table in XDocument.Load(content).Descendants(Table + "table"))
        {
            Worksheet sheet = workbook.Worksheets.Add((string)table.Attribute(Table + "name")!);
            int row = 0;
            foreach (XElement r in table.Descendants(Table + "table-row"))
            {
                int rows = Count(r, "number-rows-repeated"), column = 0;
                foreach (XElement c in r.Elements())
                {
                    int columns = Count(c, "number-columns-repeated");
                    string Read(string name) => (string)c.Attribute(Office + name)!;
                    object? value = (string?)c.Attribute(Office + "value-type") switch
                    {
                        null => null,
                        "float" or "percentage" or "currency" => double.Parse(Read("value"), CultureInfo.InvariantCulture),
                        "date" => DateTime.Parse(Read("date-value"), CultureInfo.InvariantCulture),
                        "boolean" => Read("boolean-value") == "true",
                        _ => string.Join("\n", c.Elements(Text + "p").Select(p => p.Value)),
                    };
                    for (int i = 0; value is not null && i < rows * columns; i++)
                        sheet.Cells[row + i / columns, column + i % columns].PutValue(value);
                    sheet.Cells.Merge(row, column, Count(c, "number-rows-spanned"), Count(c, "number-columns-spanned"));
                    column += columns;
                }

                row += rows;
            }
        }
    }

    /// <summary>Each sheet as a table: column widths, merged areas, bold, and each value typed with its shown text.</summary>
    internal static void Save(Workbook workbook, Stream stream)
    {
        StringBuilder styles = new("<style:style style:name=\"b\" style:family=\"table-cell\"><style:text-properties fo:font-weight=\"bold\"/></style:style>");
        StringBuilder body = new();
        int sheetIndex = 0;
        foreach (Worksheet sheet in workbook.Worksheets)
        {
            Cells cells = sheet.Cells;
            Dictionary<(int, int), Cell> byPlace = cells.All.ToDictionary(c => (c.Row, c.Column));
            int lastRow = cells.Merges.Select(m => m.Row + m.Rows - 1).Append(cells.MaxDataRow).Append(0).Max();
            int lastColumn = cells.Merges.Select(m => m.Column + m.Columns - 1).Concat(cells.ColumnWidths.Keys).Append(cells.MaxDataColumn).Append(0).Max();
            body.Append($"<table:table table:name=\"{SecurityElement.Escape(sheet.Name)}\">");
            for (int column = 0; column <= lastColumn; column++)
            {
                string name = $"w{sheetIndex}_{column}";
                bool hasWidth = cells.ColumnWidths.TryGetValue(column, out double width);
                if (hasWidth)
                    styles.Append(Invariant($"<style:style style:name=\"{name}\" style:family=\"table-column\"><style:table-column-properties style:column-width=\"{width * 0.2:0.###}cm\"/></style:style>"));
                body.Append(hasWidth ? $"<table:table-column table:style-name=\"{name}\"/>" : "<table:table-column/>");
            }

            for (int row = 0; row <= lastRow; row++)
            {
                body.Append("<table:table-row>");
                for (int column = 0; column <= lastColumn; column++)
                {
                    var merge = cells.MergeAt(row, column);
                    if (merge.Rows > 0 && (merge.Row, merge.Column) != (row, column))
                    {
                        body.Append("<table:covered-table-cell/>");
                        continue;
                    }

                    body.Append("<table:table-cell");
                    if (merge.Rows > 0)
                        body.Append($" table:number-columns-spanned=\"{merge.Columns}\" table:number-rows-spanned=\"{merge.Rows}\"");
                    byPlace.TryGetValue((row, column), out Cell? cell);
                    if (cell?.Style.Font.IsBold == true)
                        body.Append(" table:style-name=\"b\"");
                    object? value = cell?.Value;
                    body.Append(value switch
                    {
                        null => "/>",
                        DateTime date => Invariant($" office:value-type=\"date\" office:date-value=\"{date:yyyy-MM-ddTHH:mm:ss.FFFFFFF}\">"),
                        bool flag => $" office:value-type=\"boolean\" office:boolean-value=\"{(flag ? "true" : "false")}\">",
                        double number when double.IsFinite(number) => Invariant($" office:value-type=\"float\" office:value=\"{number:R}\">"),
                        _ => " office:value-type=\"string\">",
                    });
                    // The paragraph text comes from GetText, which in this stub applies only
                    // simple custom formats and falls back to plain text for the rest, while
                    // Aspose.Cells formats every code.
                    if (value is not null)
                        body.Append(string.Concat(cell!.GetText(workbook.Settings.CultureInfo).Split('\n').Select(line => $"<text:p>{SecurityElement.Escape(line)}</text:p>"))).Append("</table:table-cell>");
                }

                body.Append("</table:table-row>");
            }

            body.Append("</table:table>");
            sheetIndex++;
        }

        string content = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><office:document-content"
            + string.Concat(new[] { "office", "table", "text", "style" }.Select(ns => $" xmlns:{ns}=\"{Urn}{ns}:1.0\""))
            + $" xmlns:fo=\"{Urn}xsl-fo-compatible:1.0\" office:version=\"1.2\"><office:automatic-styles>{styles}</office:automatic-styles>"
            + $"<office:body><office:spreadsheet>{body}</office:spreadsheet></office:body></office:document-content>";
        string manifest = $"<?xml version=\"1.0\" encoding=\"UTF-8\"?><manifest:manifest xmlns:manifest=\"{Urn}manifest:1.0\" manifest:version=\"1.2\">"
            + $"<manifest:file-entry manifest:full-path=\"/\" manifest:version=\"1.2\" manifest:media-type=\"{MimeType}\"/>"
            + "<manifest:file-entry manifest:full-path=\"content.xml\" manifest:media-type=\"text/xml\"/></manifest:manifest>";

        // The mimetype entry comes first and is stored uncompressed, as OpenDocument requires.
        using MemoryStream buffer = new();
        using (ZipArchive zip = new(buffer, ZipArchiveMode.Create, leaveOpen: true))
        {
            foreach ((string name, string text) in new[] { ("mimetype", MimeType), ("META-INF/manifest.xml", manifest), ("content.xml", content) })
            {
                using Stream entry = zip.CreateEntry(name, name == "mimetype" ? CompressionLevel.NoCompression : CompressionLevel.Optimal).Open();
                entry.Write(Encoding.UTF8.GetBytes(text));
            }
        }

        buffer.Position = 0;
        buffer.CopyTo(stream);
    }

    private static int Count(XElement element, string attribute) => (int?)element.Attribute(Table + attribute) ?? 1;
}
