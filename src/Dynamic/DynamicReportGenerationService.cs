/*
 * Fills a Word template with data and writes the result to a stream as DOCX or PDF. Data sources
 * come from the data source provider and are handed to the Aspose reporting engine with their
 * codes as the names the template uses. Fields are then updated and the document is saved.
 */
using Aspose.Words;
using Aspose.Words.Reporting;
using SaveFormat = Aspose.Words.SaveFormat;

namespace Lordetro.Em2s.Application.Reporting.Dynamic;

internal class DynamicReportGenerationService : IDynamicReportGenerationService
{
    private readonly DynamicReportDataSourceProvider dataSourceProvider;

    public DynamicReportGenerationService(DynamicReportDataSourceProvider dataSourceProvider)
    {
        this.dataSourceProvider = dataSourceProvider;
    }

    public async Task GenerateAsync(DynamicReportGenerationQuery query, Stream outputStream, CancellationToken cancellationToken = default)
    {
        var parameters = new DynamicReportGenerationParameters
        {
            EntityNode = query.EntityNode,
            Period = query.Period,
            Format = query.Format
        };

        var dataSources = await this.dataSourceProvider.GetDataSourcesAsync(parameters, cancellationToken);

        var document = new Document(new MemoryStream(query.Report.Template));
        var reportingEngine = new ReportingEngine();
        // Registering Convert lets template expressions call its static methods.
        reportingEngine.KnownTypes.Add(typeof(Convert));
        // Template errors are written into the document text instead of thrown, and paragraphs
        // that the build leaves empty are removed.
        reportingEngine.Options |= ReportBuildOptions.InlineErrorText;
        reportingEngine.Options |= ReportBuildOptions.RemoveEmptyParagraphs;

        using (new FixAsposeWordCultureScope())
        {
            reportingEngine.BuildReport(document, dataSources.Instances, dataSources.Codes);
        }

        // UpdateFields recomputes field results, such as page numbers or tables of contents, after
        // the build has inserted content.
        document.UpdateFields();
        if (query.Format == DynamicReportFormat.Docx)
        {
            document.Save(outputStream, SaveFormat.Docx);
        }
        else
        {
            // first save to stream as docx, then fix the horizontal alignment problem
            // this is a known issue of Aspose Words where aligning a table inside paragraph will cause a crash

            using var stream = new MemoryStream();
            document.Save(stream, SaveFormat.Docx);

            stream.Position = 0;
            var outputDocument = new Document(stream);
            outputDocument.Save(outputStream, SaveFormat.Pdf);
        }
    }

    public Task<string> GenerateFileNameAsync(DynamicReportGenerationQuery query, CancellationToken cancellationToken = default)
    {
        // Any format other than Pdf gets the .docx extension. For example, report "Sales" on
        // entity "Site A" as PDF gives "Sales_Site A.pdf".
        var extension = query.Format == DynamicReportFormat.Pdf
            ? ".pdf"
            : ".docx";

        var fileName = $"{query.Report.Name}_{query.EntityNode.Entity.Name}{extension}";

        return Task.FromResult(fileName);
    }
}
