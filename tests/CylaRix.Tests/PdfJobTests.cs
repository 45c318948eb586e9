/*
 * Drives the App's real pages headlessly to fill a project, then checks what the generator writes
 * by reading the PDF back with PdfPig and a rendered snapshot's pixels with Magick.NET. Each step
 * opens a Window around one page, sets view-model values or sends mouse input, presses the
 * finishing button, and closes the window. Dispatcher.UIThread.RunJobs follows each UI action so
 * that bindings and handlers settle before the next read. State passes through the App's
 * singletons: the current project from IProjectManager and the services from Ioc.Default, which is
 * why TestServices.Ensure comes first. Slow work such as the parcel search and the map download is
 * awaited by polling through WaitFor.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using Avalonia.Threading;
using BeltaBex.AvaloniaUtils.Models.IShapeModel.DTO;
using BeltaBex.Helpers;
using BeltaBex.Models.PdfProcessing;
using BeltaBex.Services.GeoImage.Model;
using BeltaBex.Services.PdfProcessing;
using BeltaBex.Services.PoolData;
using BeltaBex.Services.ProjectManager;
using CommunityToolkit.Mvvm.DependencyInjection;
using CylaRix.Controls;
using CylaRix.Localization;
using CylaRix.Ui.ViewModels.Pages.Dp.MenuTop;
using CylaRix.Ui.Views.Pages.Dp.Menu.SubMenu;
using CylaRix.Ui.Views.Pages.Dp.MenuTop;
using ImageMagick;
using UglyToad.PdfPig;
using UglyToad.PdfPig.AcroForms.Fields;
using Xunit;

namespace CylaRix.Tests;

/// <summary>
/// The user's whole job: a project filled in through the program's pages (declarant, parcel found
/// through the geocoding stand-in, DP1 map, shapes on DP2, notice, first page), then the GeneratePdf
/// page's command, as the program joins them on the LocalServices stand-in.
/// </summary>
[Collection(nameof(PdfJobTests))]
public class PdfJobTests
{
    /// <summary>
    /// The same text is typed on the notice page and read back from the PDF form field, so one
    /// constant serves both ends.
    /// </summary>
    private const string Notice = "Piscine enterrée de 8 x 4 m, local technique attenant.";

    /// <summary>
    /// The 1400 x 900 size gives the page room to lay out; RunJobs after Show lets the page load
    /// and set its DataContext before the caller reads it.
    /// </summary>
    private static Window Show(Control page)
    {
        var window = new Window { Width = 1400, Height = 900, Content = page };
        window.Show();
        Dispatcher.UIThread.RunJobs();
        return window;
    }

    /// <summary>
    /// Presses the page's "Terminé" button, as a click does.
    /// </summary>
    private static void PressFinished(Window window)
    {
        // Takes the first button whose name or localised caption matches; First throws if the page
        // has no such button.
        var button = window.GetLogicalDescendants().OfType<Button>()
            .First(b => b.Name == "ButtonComplete" || Equals(b.Content, locale.Word_Finished));
        // Raising Click directly runs the same handlers as a real click without needing screen
        // coordinates.
        button.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        Dispatcher.UIThread.RunJobs();
    }

    /// <summary>
    /// Polls up to 300 times with 100 ms pauses, so for about 30 seconds, pumping the UI queue each
    /// time so that dispatcher work can finish; the final Assert fails the test if the condition
    /// never held.
    /// </summary>
    internal static async Task WaitFor(Func<bool> condition)
    {
        for (var i = 0; i < 300 && !condition(); i++)
        {
            Dispatcher.UIThread.RunJobs();
            await Task.Delay(100);
        }

        Assert.True(condition());
    }

    /// <summary>
    /// Project page: the parcel 84054 AB 0123 from the geocoding stand-in.
    /// </summary>
    internal static async Task SearchParcelAsync(GeoLocationSearchProjectViewModel geoLocation)
    {
        geoLocation.ParcelPostalCodeInput = "84800";
        // The town list fills only after the postal code is set, so the test waits for it before
        // picking a town by its city code.
        await WaitFor(() => geoLocation.ParcelTownCollection.Count > 0);
        geoLocation.ParcelTownSelected = geoLocation.ParcelTownCollection.First(t => t.Address.properties.citycode == "84054");
        geoLocation.ParcelSection = "AB";
        // The number goes in without leading zeros; the caller checks that the found parcel holds
        // it padded to four digits, as 123 becomes 0123.
        geoLocation.ParcelNumber = "123";
        await geoLocation.SearchParcelCommand.ExecuteAsync(null);
    }

    [AvaloniaFact]
    public async Task ProjectFilledThroughThePages_GivesTheCombinedDeclaration()
    {
        TestServices.Ensure();
        LocalServices.EnsureStarted();
        // What the splash screen downloads at start.
        var pdfDownload = Ioc.Default.GetRequiredService<IPdfDownload>();
        // Each template is fetched before the generator reads it, as on a normal start.
        foreach (var template in new[] { "cerfa_13703-13.pdf", "Canvas_DP_Template.pdf", "Canvas_FirstPage_Template.pdf" })
            await pdfDownload.GetPdfTemplate(template);
        var projectManager = Ioc.Default.GetRequiredService<IProjectManager>();
        // The random suffix keeps each run's project folder apart from earlier ones.
        projectManager.CreateNewProject("Job-" + Guid.NewGuid().ToString("N")[..8]);
        var project = projectManager.CurrentProject!;

        // Declarant
        var window = Show(new DeclarantView());
        // The page's own view model is read from its DataContext, so the values set below are the
        // ones its Save command writes.
        var declarant = (DeclarantViewModel)((Control)window.Content!).DataContext!;
        declarant.IsIndividual = true;
        declarant.CurrentDeclarant.Individual.LastName = "Martin";
        declarant.CurrentDeclarant.Individual.FirstName = "Jeanne";
        declarant.CurrentDeclarant.LandAndProject.Number = "12";
        declarant.CurrentDeclarant.LandAndProject.Street = "Avenue des Quatre Otages";
        declarant.SaveCommand.Execute(null);
        // Save stores the values first; pressing the button afterwards runs the page's own
        // finishing step on what was saved.
        PressFinished(window);
        window.Close();

        await SearchParcelAsync(Ioc.Default.GetRequiredService<GeoLocationSearchProjectViewModel>());
        // The parcel search writes its result into the current project, which is checked here.
        Assert.Equal("0123", project.SelectedParcel.Parcel.properties.number);

        // DP1 shows (and keeps) the map at its scale; DP2 gets a line and a rectangle.
        window = Show(new Dp1View());
        // The file name joins the project name with the DP1 scale, so the wait ends only once the
        // map at that scale has been saved.
        var dp1Map = Path.Combine(project.FolderPath, $"{project.Name}_WmsFR_{project.ViewGeoScales["DP1"]}.jpg");
        await WaitFor(() => File.Exists(dp1Map));
        PressFinished(window);
        window.Close();
        window = Show(new Dp2View());
        // Single: the DP2 page holds exactly one canvas control, whose drawing surface takes the
        // clicks.
        var canvasView = window.GetLogicalDescendants().OfType<CanvasEldaNixView>().Single();
        var drawingCanvas = canvasView.FindControl<Canvas>("DrawingCanvas")!;
        foreach (var (tool, from, to) in new[]
                 {
                     ("ToggleButtonShapeLine", new Point(100, 100), new Point(300, 200)),
                     ("ToggleButtonShapeRectangle", new Point(150, 300), new Point(350, 450))
                 })
        {
            // Checking a tool's toggle selects the shape to draw; each shape then takes two
            // clicks, one at its start point and one at its end point.
            canvasView.FindControl<ToggleButton>(tool)!.IsChecked = true;
            foreach (var point in new[] { from, to })
            {
                // Canvas points are turned into window points because the headless mouse input is
                // given in window coordinates.
                var windowPoint = drawingCanvas.TranslatePoint(point, window)!.Value;
                window.MouseMove(windowPoint);
                window.MouseDown(windowPoint, MouseButton.Left);
                window.MouseUp(windowPoint, MouseButton.Left);
                Dispatcher.UIThread.RunJobs();
            }
            // Unchecking the tool keeps the next shape from being drawn with the previous one.
            canvasView.FindControl<ToggleButton>(tool)!.IsChecked = false;
        }
        PressFinished(window);
        window.Close();

        // Descriptive notice
        window = Show(new DescriptiveNoticeView());
        var notice = (DescriptiveNoticeViewModel)((Control)window.Content!).DataContext!;
        notice.CurrentDescriptiveNotice.ProjectDescription = Notice;
        notice.SaveCommand.Execute(null);
        PressFinished(window);
        window.Close();

        // First page: the owner and the builder as typed in.
        window = Show(new FirstPageView());
        var firstPage = (FirstPageViewModel)((Control)window.Content!).DataContext!;
        firstPage.CurrentFirstPage.ProjectOwner.FirstName = "Jeanne";
        firstPage.CurrentFirstPage.ProjectOwner.LastName = "Martin";
        firstPage.CurrentFirstPage.Builder.CompanyName = "Piscines du Luberon";
        firstPage.SaveCommand.Execute(null);
        PressFinished(window);
        window.Close();

        var generatePdf = Ioc.Default.GetRequiredService<GeneratePdfViewModel>();
        // After OnLoaded the print flags follow the pages filled above: the asserts expect those
        // five on and DP3, DP6, DP7 and DP8 off.
        generatePdf.OnLoaded();
        // With a single document, every part goes into the one file named after the CERFA, which
        // is opened below.
        generatePdf.ShouldPrintSingleDocument = true;
        Assert.True(generatePdf.ShouldPrintFirstPage && generatePdf.ShouldPrintCerfa && generatePdf.ShouldPrintDp1
                    && generatePdf.ShouldPrintDp2 && generatePdf.ShouldPrintDescriptiveNotice);
        Assert.False(generatePdf.ShouldPrintDp3 || generatePdf.ShouldPrintDp6 || generatePdf.ShouldPrintDp7 || generatePdf.ShouldPrintDp8);
        await generatePdf.GeneratePdfCommand.ExecuteAsync(null);

        using var pdf = PdfDocument.Open(Path.Combine(project.FolderPath, $"{project.Name}_CERFA_13703.pdf"));
        // Cover, CERFA (one page), DP1, DP2, notice.
        Assert.Equal(5, pdf.NumberOfPages);
        // Page 1 is the cover with the typed names, page 3 is DP1 with its scale and one map
        // image, and page 4 is DP2 with one image.
        Assert.Contains("Jeanne Martin", pdf.GetPage(1).Text);
        Assert.Contains("Piscines du Luberon", pdf.GetPage(1).Text);
        Assert.Contains("PLAN DE SITUATION", pdf.GetPage(3).Text);
        Assert.Contains("Echelle: 1/1500", pdf.GetPage(3).Text);
        Assert.Single(pdf.GetPage(3).GetImages());
        Assert.Contains("PLAN DE MASSE", pdf.GetPage(4).Text);
        Assert.Single(pdf.GetPage(4).GetImages());
        Assert.True(pdf.TryGetForm(out var form));
        // Only text fields are kept, keyed by partial name; ToDictionary would throw if a name
        // appeared twice.
        var fields = form.Fields.OfType<AcroTextField>().ToDictionary(f => f.Information.PartialName, f => f.Value);
        Assert.Equal("Martin", fields["D1N_nom"]);
        Assert.Equal("Jeanne", fields["D1P_prenom"]);
        Assert.Equal("Avenue des Quatre Otages", fields["T2V_voie"]);
        Assert.Equal("AB", fields["T2S_section"]);
        // The parcel number is padded to four digits in the form as well.
        Assert.Equal("0123", fields["T2N_numero"]);
        Assert.Equal(Notice, fields["DN_project_description"]);
    }

    /// <summary>
    /// A pool added on DP2 before anything was exported from the 3D program (no Top.png) is left off
    /// the DP2 page, and the declaration is still written.
    /// </summary>
    [AvaloniaFact]
    public async Task Dp2PoolWithNothingExported_GivesTheDeclarationWithItsDp2Page()
    {
        TestServices.Ensure();
        LocalServices.EnsureStarted();
        // Only the DP frame template and the pool data are set up here; none of the project pages
        // are filled.
        await Ioc.Default.GetRequiredService<IPdfDownload>().GetPdfTemplate("Canvas_DP_Template.pdf");
        await Ioc.Default.GetRequiredService<IPoolDataService>().InitializeAsync();
        var projectManager = Ioc.Default.GetRequiredService<IProjectManager>();
        projectManager.CreateNewProject("Pool-" + Guid.NewGuid().ToString("N")[..8]);
        var project = projectManager.CurrentProject!;
        // Position and bounding box are set directly instead of through the parcel search, and
        // ComputeBBox is given the same coordinates.
        project.CurrentGeoPosition = [5.056, 43.917];
        project.GeoInformation = new GeoImageModel().ComputeBBox(true, 500, [5.056, 43.917]);
        var window = Show(new Dp2View());
        // Checking the pool toggle adds the pool with no mouse input, as the assertion after
        // closing shows.
        window.GetLogicalDescendants().OfType<ToggleButton>().Single(b => b.Name == "ToggleButtonShapePool").IsChecked = true;
        Dispatcher.UIThread.RunJobs();
        window.Close();
        Assert.Single(project.ShapeList, s => s.ShapeName == "Pool");

        // Only DP2 is printed into the single document, so the file must hold that one page.
        await Ioc.Default.GetRequiredService<IPdfGenerator>().GeneratePdf(new PdfGenerationSettings
        {
            ShouldPrintFirstPage = false, ShouldPrintCerfa = false, ShouldPrintDp1 = false, ShouldPrintDp2 = true,
            ShouldPrintDp3 = false, ShouldPrintDp6 = false, ShouldPrintDp7 = false, ShouldPrintDp8 = false,
            ShouldPrintDescriptiveNotice = false, ShouldPrintSingleDocument = true
        });

        using var pdf = PdfDocument.Open(Path.Combine(project.FolderPath, $"{project.Name}_CERFA_13703.pdf"));
        // Assert.Single fails if the missing pool image dropped the page or added another.
        Assert.Contains("PLAN DE MASSE", Assert.Single(pdf.GetPages()).Text);
    }

    /// <summary>
    /// The DP pages' snapshot of a rectangle as the canvas saves it (corners in degrees, no diameter):
    /// its outline is drawn where its corners are.
    /// </summary>
    [AvaloniaFact]
    public async Task SavedRectangle_IsDrawnInTheDpSnapshot()
    {
        TestServices.Ensure();
        var projectManager = Ioc.Default.GetRequiredService<IProjectManager>();
        projectManager.CreateNewProject("Snapshot-" + Guid.NewGuid().ToString("N")[..8]);
        var project = projectManager.CurrentProject!;
        project.CurrentGeoPosition = [5.056, 43.917];
        project.GeoInformation = new GeoImageModel().ComputeBBox(true, 500, [5.056, 43.917]);
        // Corners at a quarter and three quarters of the 548 x 594 canvas: x 137..411, y 148.5..445.5.
        var box = new GeoImageModel().ComputeBBox(false, 500, [5.056, 43.917])["BoundingBox"];
        double Long(double f) => box[0] + (box[2] - box[0]) * f;
        double Lat(double f) => box[1] - (box[1] - box[3]) * f;
        // Corners run clockwise from the top left, and the centre sits at the half fractions.
        var rectangle = new ShapeDto
        {
            ShapeName = "Rectangle", Name = "Rectangle", ViewVisibility = ["DP2"], StrokeThickness = 1,
            StrokeDashArray = [0, 0], ShapeStrokeColor = Avalonia.Media.Colors.Black, ShapeFillColor = Avalonia.Media.Colors.White,
            GeoPosition = new() { ["Lat"] = Lat(0.5), ["Long"] = Long(0.5) },
            Points =
            [
                new() { ["Lat"] = Lat(0.25), ["Long"] = Long(0.25) }, new() { ["Lat"] = Lat(0.25), ["Long"] = Long(0.75) },
                new() { ["Lat"] = Lat(0.75), ["Long"] = Long(0.75) }, new() { ["Lat"] = Lat(0.75), ["Long"] = Long(0.25) }
            ]
        };
        // The renderer receives the project manager and the shape list before TakeSnapShot draws
        // them into the file.
        var renderer = new CanvasToImageRenderer();
        renderer.SetProjectManager(projectManager);
        renderer.SetShapelist([rectangle]);
        var snapshot = Path.Combine(project.FolderPath, "snapshot.png");

        await renderer.TakeSnapShot(snapshot);

        using var image = new MagickImage(snapshot);
        using var pixels = image.GetPixels();
        // Column 137 is the left edge at a quarter of 548; rows 160 to 429 lie inside
        // 148.5..445.5, so up to 270 pixels can be dark and more than 250 must be.
        var darkOnLeftEdge = Enumerable.Range(160, 270).Count(y => pixels.GetPixel(137, y).ToColor()!.R < 128);
        Assert.True(darkOnLeftEdge > 250, $"{darkOnLeftEdge} dark pixels on the left edge");
        // x 60 lies left of the rectangle, so a light pixel there shows the outline is not shifted
        // or spread out.
        Assert.True(pixels.GetPixel(60, 300).ToColor()!.R > 128);
    }
}
