// Part of the Aspose.Cells and Aspose.Words stand-ins (paid libraries, not available here): lines of plain
// text written as a PDF through PdfPig, in one of its standard fonts.
using System.Globalization;
using System.Text;
using UglyToad.PdfPig.Content;
using UglyToad.PdfPig.Core;
using UglyToad.PdfPig.Fonts.Standard14Fonts;
using UglyToad.PdfPig.Writer;

namespace Stubs;

internal static class TextPdf
{
    /// <summary>
    /// Each section's lines from the top of a new A4 page, a new page when one is full. The standard fonts
    /// write printable ASCII only: accents are dropped, spaces made plain, other characters show as '?'.
    /// </summary>
    internal static void Write(Stream stream, IEnumerable<IEnumerable<string>> sections, Standard14Font standardFont, double fontSize, double lineHeight, double margin)
    {
        using PdfDocumentBuilder builder = new();
        PdfDocumentBuilder.AddedFont font = builder.AddStandard14Font(standardFont);
        foreach (IEnumerable<string> lines in sections)
        {
            PdfPageBuilder? page = null;
            double y = 0;
            foreach (string line in lines)
            {
                if (page is null || y < margin)
                {
                    page = builder.AddPage(PageSize.A4);
                    y = page.PageSize.Height - margin;
                }

                if (line.Length > 0)
                    page.AddText(Printable(line), fontSize, new PdfPoint(margin, y), font);
                y -= lineHeight;
            }
        }

        stream.Write(builder.Build());
    }

    private static string Printable(string text) =>
        new(text.Normalize(NormalizationForm.FormD).Where(c => CharUnicodeInfo.GetUnicodeCategory(c) != UnicodeCategory.NonSpacingMark)
            .Select(c => char.IsWhiteSpace(c) ? ' ' : c is >= ' ' and <= '~' ? c : '?').ToArray());
}
