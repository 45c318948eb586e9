using Avalonia.Headless.XUnit;
using BeltaBex.Models.PdfProcessing;
using BeltaBex.Models.ProjectManager;
using BeltaBex.Services.PdfProcessing;
using BeltaBex.Services.ProjectManager;
using CommunityToolkit.Mvvm.DependencyInjection;
using UglyToad.PdfPig;
using UglyToad.PdfPig.AcroForms.Fields;
using UglyToad.PdfPig.Content;
using UglyToad.PdfPig.Writer;
using Xunit;

namespace CylaRix.Tests;

/// <summary>
/// The declaration's PDFs through PdfDocumentsCreator and PdfGenerator (iText stand-in over PDFsharp),
/// read back with PdfPig. PdfHelper reads the app's fonts from its Avalonia assets, hence the headless
/// application. The CERFA template is a small form under Data/ with some of the CERFA's field names.
/// </summary>
// One collection with PdfJobTests: both write the PDF templates in the temp folder.
[Collection(nameof(PdfJobTests))]
public class PdfTests
{
    public PdfTests() => TestServices.Ensure();

    private static readonly string[] NoticeTexts =
    [
        "Piscine enterrée de 8 x 4 m, local technique attenant.",
        "Margelles en pierre reconstituée beige, liner gris clair.",
        "Coque polyester posée sur radier béton.",
        "Haie de lauriers conservée le long de la limite ouest.",
        "Aucune autre construction prévue."
    ];

    private static ProjectModel OpenProject()
    {
        var manager = Ioc.Default.GetRequiredService<IProjectManager>();
        manager.CreateNewProject("Pdf-" + Guid.NewGuid().ToString("N")[..8]);
        var project = manager.CurrentProject!;
        project.Declarant.IsIndividual = true;
        project.Declarant.Individual.FirstName = "Jeanne";
        project.Declarant.Individual.LastName = "Martin";
        project.SelectedParcel!.Parcel.properties.section = "AB";
        project.DescriptiveNotice.ProjectDescription = NoticeTexts[0];
        project.DescriptiveNotice.MaterialsColorsDescription = NoticeTexts[1];
        project.DescriptiveNotice.ConstructionBreakDescription = NoticeTexts[2];
        project.DescriptiveNotice.GreenSpacesDescription = NoticeTexts[3];
        project.DescriptiveNotice.AdditionalInformation = NoticeTexts[4];
        File.Copy(Path.Combine(AppContext.BaseDirectory, "Data", "cerfa_template_small.pdf"),
            Path.Combine(Path.GetTempPath(), "cerfa_13703-13.pdf"), true);
        return project;
    }

    /// <summary>
    /// A blank A4 page as the DP frame template that the generator reads from the temp folder.
    /// </summary>
    private static void WriteBlankDpTemplate()
    {
        var template = new PdfDocumentBuilder();
        template.AddPage(PageSize.A4);
        File.WriteAllBytes(Path.Combine(Path.GetTempPath(), "Canvas_DP_Template.pdf"), template.Build());
    }

    private static Dictionary<string, AcroFieldBase> Fields(PdfDocument pdf)
    {
        Assert.True(pdf.TryGetForm(out var form));
        return form.Fields.ToDictionary(f => f.Information.PartialName);
    }

    private static string? TextOf(Dictionary<string, AcroFieldBase> fields, string name)
        => Assert.IsType<AcroTextField>(fields[name]).Value;

    [AvaloniaFact]
    public void DescriptiveNotice_HoldsTitleAndTheFiveTexts()
    {
        OpenProject();

        var path = Ioc.Default.GetRequiredService<IPdfDocumentsCreator>().CreateDescriptiveNoticeDocument();

        using var pdf = PdfDocument.Open(path);
        Assert.Equal(1, pdf.NumberOfPages);
        Assert.Contains("Notice descriptive", pdf.GetPage(1).Text);
        var fields = Fields(pdf);
        Assert.Equal(NoticeTexts, new[]
        {
            "DN_project_description", "DN_materials_and_colors_description", "DN_construction_or_break_type_description",
            "DN_green_spaces_description", "DN_additional_information"
        }.Select(name => TextOf(fields, name)));
    }

    [AvaloniaFact]
    public void ParagraphMeasures_WrapAtThePagesColumnWidth()
    {
        var helper = Ioc.Default.GetRequiredService<IPdfHelper>();
        var document = new iText.Layout.Document(new iText.Kernel.Pdf.PdfDocument(
            new iText.Kernel.Pdf.PdfWriter(Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".pdf"))));
        var sentence = new iText.Layout.Element.Paragraph(NoticeTexts[0]);

        Assert.Equal(helper.GetParagraphHeight(document, new iText.Layout.Element.Paragraph("Piscine")),
            helper.GetParagraphHeight(document, sentence));
        Assert.True(helper.GetParagraphWidth(document, sentence) > 200);
    }

    [AvaloniaFact]
    public void Cerfa_HoldsTheDeclarantsValues()
    {
        OpenProject();

        var path = Ioc.Default.GetRequiredService<IPdfDocumentsCreator>().CreateCerfaDocument();

        using var pdf = PdfDocument.Open(path);
        var fields = Fields(pdf);
        Assert.Equal("Martin", TextOf(fields, "D1N_nom"));
        Assert.Equal("Jeanne", TextOf(fields, "D1P_prenom"));
        Assert.Equal("AB", TextOf(fields, "T2S_section"));
        Assert.True(Assert.IsType<AcroCheckboxField>(fields["C5ZE1_piscine"]).IsChecked);
    }

    [AvaloniaFact]
    public async Task SingleDocument_KeepsTheFieldsOfEachPart()
    {
        var project = OpenProject();

        var generated = await Ioc.Default.GetRequiredService<IPdfGenerator>().GeneratePdf(new PdfGenerationSettings
        {
            ShouldPrintFirstPage = false, ShouldPrintCerfa = true, ShouldPrintDp1 = false, ShouldPrintDp2 = false,
            ShouldPrintDp3 = false, ShouldPrintDp6 = false, ShouldPrintDp7 = false, ShouldPrintDp8 = false,
            ShouldPrintDescriptiveNotice = true, ShouldPrintSingleDocument = true
        });

        Assert.True(generated);
        using var pdf = PdfDocument.Open(Path.Combine(project.FolderPath, $"{project.Name}_CERFA_13703.pdf"));
        Assert.Equal(2, pdf.NumberOfPages);
        var fields = Fields(pdf);
        Assert.Equal("Martin", TextOf(fields, "D1N_nom"));
        Assert.Equal(NoticeTexts[0], TextOf(fields, "DN_project_description"));
    }

    [AvaloniaFact]
    public async Task Dp3_CompletedInItsView_IsPrintedWithTheViewsImage()
    {
        var project = OpenProject();
        WriteBlankDpTemplate();
        // What the DP3 canvas writes on "Terminé".
        project.CompletedViewStatuses["DP3"] = true;
        File.Copy(Path.Combine(AppContext.BaseDirectory, "Data", "dp3_view.png"), Path.Combine(project.FolderPath, "DP3.png"));

        await Ioc.Default.GetRequiredService<IPdfGenerator>().GeneratePdf(new PdfGenerationSettings
        {
            ShouldPrintFirstPage = false, ShouldPrintCerfa = false, ShouldPrintDp1 = false, ShouldPrintDp2 = false,
            ShouldPrintDp3 = true, ShouldPrintDp6 = false, ShouldPrintDp7 = false, ShouldPrintDp8 = false,
            ShouldPrintDescriptiveNotice = false, ShouldPrintSingleDocument = false
        });

        using var pdf = PdfDocument.Open(Path.Combine(project.FolderPath, $"{project.Name}_DP3-LONG.pdf"));
        var page = pdf.GetPage(1);
        Assert.Contains("PLAN DE COUPE", page.Text);
        Assert.Single(page.GetImages());
    }

    [AvaloniaFact]
    public async Task Dp678_WithNoImportedImage_EachGetTheirPage()
    {
        var project = OpenProject();
        WriteBlankDpTemplate();
        // What the DP7 canvas writes on "Terminé"; DP6 and DP8 have nothing.
        File.Copy(Path.Combine(AppContext.BaseDirectory, "Data", "dp3_view.png"), Path.Combine(project.FolderPath, "DP7.png"));

        await Ioc.Default.GetRequiredService<IPdfGenerator>().GeneratePdf(new PdfGenerationSettings
        {
            ShouldPrintFirstPage = false, ShouldPrintCerfa = false, ShouldPrintDp1 = false, ShouldPrintDp2 = false,
            ShouldPrintDp3 = false, ShouldPrintDp6 = true, ShouldPrintDp7 = true, ShouldPrintDp8 = true,
            ShouldPrintDescriptiveNotice = false, ShouldPrintSingleDocument = true
        });

        using var pdf = PdfDocument.Open(Path.Combine(project.FolderPath, $"{project.Name}_CERFA_13703.pdf"));
        Assert.Equal(3, pdf.NumberOfPages);
        Assert.Contains("PAYSAGERE", pdf.GetPage(1).Text);
        Assert.Contains("PROCHE", pdf.GetPage(2).Text);
        Assert.Single(pdf.GetPage(2).GetImages());
        Assert.Contains("LOINTAIN", pdf.GetPage(3).Text);
    }
}
