// Stand-in for Aspose.Words' Document (a paid library, not available here): a document is its
// paragraphs' plain text, read from and written to .docx, and written to PDF through PdfPig.
using System.IO.Compression;
using System.Xml.Linq;
using Stubs;
using UglyToad.PdfPig.Fonts.Standard14Fonts;

namespace Aspose.Words;

/// <summary>The formats a document can be saved in.</summary>
public enum SaveFormat
{
    Docx,
    Pdf
}

/// <summary>A Word document held as the text of its paragraphs, in document order.</summary>
public class Document
{
    private static readonly XNamespace W = "http://schemas.openxmlformats.org/wordprocessingml/2006/main";

    /// <summary>Reads the paragraphs of a .docx: each w:p's text is its own w:t runs joined.</summary>
    public Document(Stream stream)
    {
        using var zip = new ZipArchive(stream, ZipArchiveMode.Read, leaveOpen: true);
        var entry = zip.GetEntry("word/document.xml")
            ?? throw new InvalidDataException("The file is not a Word document: word/document.xml is missing.");
        using var xml = entry.Open();
        var body = XDocument.Load(xml);
        // A run belongs to its nearest paragraph, so a paragraph nested in another (text box) is read once.
        this.Paragraphs = body.Descendants(W + "p")
            .Select(p => string.Concat(p.Descendants(W + "t")
                .Where(t => t.Ancestors(W + "p").First() == p)
                .Select(t => t.Value)))
            .ToList();
    }

    internal List<string> Paragraphs { get; set; }

    /// <summary>Field results are read as plain paragraph text, so no field is left to refresh.</summary>
    public void UpdateFields()
    {
    }

    public void Save(Stream stream, SaveFormat saveFormat)
    {
        if (saveFormat == SaveFormat.Pdf)
        {
            // One line per paragraph in Helvetica, at least one page.
            TextPdf.Write(stream, [this.Paragraphs.DefaultIfEmpty(string.Empty)], Standard14Font.Helvetica, fontSize: 11, lineHeight: 14, margin: 50);
        }
        else
        {
            this.SaveDocx(stream);
        }
    }

    private void SaveDocx(Stream stream)
    {
        XNamespace ct = "http://schemas.openxmlformats.org/package/2006/content-types";
        XNamespace rel = "http://schemas.openxmlformats.org/package/2006/relationships";
        var contentTypes = new XElement(ct + "Types",
            new XElement(ct + "Default", new XAttribute("Extension", "rels"),
                new XAttribute("ContentType", "application/vnd.openxmlformats-package.relationships+xml")),
            new XElement(ct + "Default", new XAttribute("Extension", "xml"), new XAttribute("ContentType", "application/xml")),
            new XElement(ct + "Override", new XAttribute("PartName", "/word/document.xml"),
                new XAttribute("ContentType", "application/vnd.openxmlformats-officedocument.wordprocessingml.document.main+xml")));
        var rels = new XElement(rel + "Relationships",
            new XElement(rel + "Relationship", new XAttribute("Id", "rId1"), new XAttribute("Target", "word/document.xml"),
                new XAttribute("Type", "http://schemas.openxmlformats.org/officeDocument/2006/relationships/officeDocument")));
        var document = new XElement(W + "document", new XAttribute(XNamespace.Xmlns + "w", W.NamespaceName),
            new XElement(W + "body", this.Paragraphs.Select(text => new XElement(W + "p",
                new XElement(W + "r", new XElement(W + "t", new XAttribute(XNamespace.Xml + "space", "preserve"), text))))));

        using var zip = new ZipArchive(stream, ZipArchiveMode.Create, leaveOpen: true);
        foreach (var (name, root) in new[] { ("[Content_Types].xml", contentTypes), ("_rels/.rels", rels), ("word/document.xml", document) })
        {
            using var part = zip.CreateEntry(name).Open();
            new XDocument(new XDeclaration("1.0", "UTF-8", "yes"), root).Save(part);
        }
    }
}
