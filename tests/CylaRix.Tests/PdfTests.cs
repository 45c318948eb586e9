/*
 * Builds projects in code without the pages and checks each PDF that the documents creator and the
 * generator write, reading text, form fields and images back with PdfPig. OpenProject is the
 * shared setup: it makes a new current project with a declarant, a parcel section and five notice
 * texts, and copies the small CERFA template into the temp folder. WriteBlankDpTemplate puts the
 * DP frame template in the same folder. The DP tests also place the images the views would have
 * saved into the project folder before generating, then open the written file by its project-based
 * name.
 */
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using Avalonia.Threading;
using BeltaBex.Models.PdfProcessing;
using BeltaBex.Models.ProjectManager;
using BeltaBex.Services.PdfProcessing;
using BeltaBex.Services.ProjectManager;
using CommunityToolkit.Mvvm.DependencyInjection;
using CylaRix.Controls;
using CylaRix.Ui.Views.Pages.Dp.Menu.SubMenu;
using ImageMagick;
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
    /// <summary>
    /// The constructor runs before each test, so Ioc.Default is ready before any service is
    /// resolved.
    /// </summary>
    public PdfTests() => TestServices.Ensure();

    /// <summary>
    /// Order matters: the notice test compares these five, in this order, with the five notice
    /// fields.
    /// </summary>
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
        // Only the section is set on the parcel; the CERFA test reads it back from T2S_section.
        project.SelectedParcel!.Parcel.properties.section = "AB";
        project.DescriptiveNotice.ProjectDescription = NoticeTexts[0];
        project.DescriptiveNotice.MaterialsColorsDescription = NoticeTexts[1];
        project.DescriptiveNotice.ConstructionBreakDescription = NoticeTexts[2];
        project.DescriptiveNotice.GreenSpacesDescription = NoticeTexts[3];
        project.DescriptiveNotice.AdditionalInformation = NoticeTexts[4];
        // Overwrite is on because every test copies the template again to the same temp path.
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
        // The file takes the template name the generator reads, and its one empty A4 page gives
        // the DP pages a frame with nothing else on it.
        File.WriteAllBytes(Path.Combine(Path.GetTempPath(), "Canvas_DP_Template.pdf"), template.Build());
    }

    private static Dictionary<string, AcroFieldBase> Fields(PdfDocument pdf)
    {
        Assert.True(pdf.TryGetForm(out var form));
        // Every field is keyed by its partial name; a repeated name would make ToDictionary throw.
        return form.Fields.ToDictionary(f => f.Information.PartialName);
    }

    /// <summary>
    /// IsType fails the test when the field is not a text field, before any value is compared.
    /// </summary>
    private static string? TextOf(Dictionary<string, AcroFieldBase> fields, string name)
        => Assert.IsType<AcroTextField>(fields[name]).Value;

    [AvaloniaFact]
    public void DescriptiveNotice_HoldsTitleAndTheFiveTexts()
    {
        OpenProject();

        // The creator returns the path of the file it wrote, which is opened next.
        var path = Ioc.Default.GetRequiredService<IPdfDocumentsCreator>().CreateDescriptiveNoticeDocument();

        using var pdf = PdfDocument.Open(path);
        Assert.Equal(1, pdf.NumberOfPages);
        Assert.Contains("Notice descriptive", pdf.GetPage(1).Text);
        var fields = Fields(pdf);
        // Assert.Equal compares the two sequences element by element, so each text must sit in its
        // own field in this order.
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
        // An iText document writing to a fresh temp file gives the helper a page layout to measure
        // against.
        var document = new iText.Layout.Document(new iText.Kernel.Pdf.PdfDocument(
            new iText.Kernel.Pdf.PdfWriter(Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".pdf"))));
        var sentence = new iText.Layout.Element.Paragraph(NoticeTexts[0]);

        // The one-word paragraph and the full sentence have the same height, so the sentence still
        // fits on one line of the column; a width above 200 shows it was really measured.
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
        // Nothing in OpenProject adds a pool, yet the pool checkbox must come out checked.
        Assert.True(Assert.IsType<AcroCheckboxField>(fields["C5ZE1_piscine"]).IsChecked);
    }

    [AvaloniaFact]
    public async Task SingleDocument_KeepsTheFieldsOfEachPart()
    {
        var project = OpenProject();

        // With the CERFA and the notice both on and a single document requested, the two parts are
        // joined into one two-page file whose form keeps the fields of both.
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

        // Without a single document, DP3 goes into its own file rather than the CERFA-named one.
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
        // DP7 gets a text through "Ajouter le texte"; DP8 is only opened and DP6 left unopened.
        foreach (var view in new Control[] { new Dp7View(), new Dp8View() })
        {
            // Each view is shown in a window and closed again, which is all it takes here to open
            // a page.
            var window = new Window { Width = 1400, Height = 900, Content = view };
            window.Show();
            Dispatcher.UIThread.RunJobs();
            var canvasView = window.GetLogicalDescendants().OfType<CanvasEldaNixView>().Single();
            if (view is Dp7View)
            {
                // The text typed into txtNewTextBlock is added to DP7 by the button found through
                // its caption.
                canvasView.FindControl<TextBox>("txtNewTextBlock")!.Text = "Maison voisine";
                canvasView.GetLogicalDescendants().OfType<Button>().Single(b => Equals(b.Content, "Ajouter le texte"))
                    .RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                Dispatcher.UIThread.RunJobs();
            }
            window.Close();
        }
        // Each view's map at its scale, as the map service saves it: a blue square.
        foreach (var scale in project.ViewGeoScales.Values)
            File.Copy(Path.Combine(AppContext.BaseDirectory, "Data", "dp3_view.png"),
                Path.Combine(project.FolderPath, $"{project.Name}_WmsFR_{scale}.jpg"), true);

        // Only DP6, DP7 and DP8 go into one document: three pages, in the order the asserts read
        // them.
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
        Assert.Contains("LOINTAIN", pdf.GetPage(3).Text);
        // Both pictures show the map; only DP7's shows black text on it.
        var (dp7Map, dp7Text) = MapAndTextPixels(pdf.GetPage(2));
        var (dp8Map, dp8Text) = MapAndTextPixels(pdf.GetPage(3));
        Assert.True(dp7Map > 1000 && dp8Map > 1000, $"map pixels: DP7 {dp7Map}, DP8 {dp8Map}");
        // dp8Text must be zero, so the copied map image itself holds no near-black pixels and any
        // dark pixels on DP7 come from the added text.
        Assert.True(dp7Text > 20 && dp8Text == 0, $"text pixels: DP7 {dp7Text}, DP8 {dp8Text}");
    }

    /// <summary>
    /// Counts, in the page's single image, blue pixels (B above 140 and R below 80) as map and
    /// near-black pixels (all channels below 40) as text; TryGetPng must succeed.
    /// </summary>
    private static (int Map, int Text) MapAndTextPixels(Page page)
    {
        Assert.True(Assert.Single(page.GetImages()).TryGetPng(out var png));
        using var image = new MagickImage(png);
        using var pixels = image.GetPixels();
        var colors = pixels.Select(p => p.ToColor()!).ToList();
        return (colors.Count(c => c.B > 140 && c.R < 80), colors.Count(c => c.R < 40 && c.G < 40 && c.B < 40));
    }
}
