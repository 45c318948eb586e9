/*
 * Builds lists of positioned text and image shapes (PdfShapesDTO) for each page of a PDF
 * declaration, with one method per page kind, all reading the current project from the project
 * manager. Positions are given in centimetres times Cm, and iText measures y upward from the
 * bottom, so most y values are written as PdfHeight minus an offset from the top. Pages after the
 * first share a header (contact and land address at top left, a centred view title and a scaled
 * logo) and a footer text taken from a shape named "Footer-" plus a view or image name. Picture
 * areas come either from image files in the project folder or from snapshots that
 * CanvasToImageRenderer draws on the Avalonia UI thread into the temp folder. Each snapshot draws
 * the project's non-footer shapes visible in that view over a background image. DP2 also downloads
 * its background through GeoImageService and reports progress through the reporter set by
 * SetProgressReporter.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Avalonia.Media.Imaging;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.DependencyInjection;
using iText.Layout.Properties;
using BeltaBex.AvaloniaUtils.Models.IShapeModel.DTO;
using BeltaBex.Helpers;
using BeltaBex.Models.Declarant;
using BeltaBex.Models.FirstPage;
using BeltaBex.Models.LorveRelImage;
using BeltaBex.Models.PdfProcessing.Models.DTO;
using BeltaBex.Models.PdfProcessing.Models.Shapes;
using BeltaBex.Services.GeoImage;
using BeltaBex.Services.GeoImage.Model;
using BeltaBex.Services.ProjectManager;
using BeltaBex.Services.UserApplicationSetting;

namespace BeltaBex.Services.PdfProcessing;

/// <summary>
/// Holds no per-page state between calls: every Get method builds a fresh PdfShapesDTO from the
/// project loaded at call time. The only mutable field is the progress reporter.
/// </summary>
public class PdfShapesManager : IPdfShapesManager
{
    /// <summary>
    /// Resolved from the CommunityToolkit Ioc container when the instance is constructed, so the
    /// container must already be configured. GetRequiredService throws if IProjectManager is not
    /// registered.
    /// </summary>
    private readonly IProjectManager _projectManager = Ioc.Default.GetRequiredService<IProjectManager>();
    /// <summary>
    /// Stays null until SetProgressReporter is called. Only GetPdfShapesForDp2 reads it.
    /// </summary>
    private IProgress<Tuple<string, double>> _progressReporter;

    private readonly IUserSettings _userSettings = Ioc.Default.GetRequiredService<IUserSettings>();

    /// <summary>
    /// Multiplier that turns centimetre values into page units. For example, 4.3 cm becomes 4.3 *
    /// 28.35 = 121.905, the same value used as the DP1/DP2 scale line offset.
    /// </summary>
    private readonly float Cm = 28.35f;
    /// <summary>
    /// Page size in page units. Half the width, 297.48, is the x used for every centred text line.
    /// </summary>
    private readonly float PdfWidth = 594.96f;
    private readonly float PdfHeight = 841.92f;

    /// <summary>
    /// Three text sizes: S for body text, headers and footers, M for builder details and the DP6
    /// caption, and L for the first page titles.
    /// </summary>
    private readonly int FontSize_S = 12;
    private readonly int FontSize_M = 14;
    private readonly int FontSize_L = 22;

    /// <summary>
    /// Must be called before GetPdfShapesForDp2, whose progress callback reports through this
    /// field.
    /// </summary>
    public void SetProgressReporter(IProgress<Tuple<string, double>> progressReporter)
    {
        _progressReporter = progressReporter;
    }

    /// <summary>
    /// Lays out the cover page from fixed offsets: two title lines, the owner name under a heading,
    /// the builder block to the right of centre, an optional logo to the left of centre, and a grey
    /// credit line near the bottom. Expects CurrentProject, its ProjectOwner, FirstPage and
    /// FirstPage.Builder to be set.
    /// </summary>
    public PdfShapesDTO GetPdfShapesForFirstPage()
    {
        var projectOwner = _projectManager.CurrentProject.ProjectOwner;
        var firstPage = _projectManager.CurrentProject.FirstPage;
        var pdfShapes = new PdfShapesDTO();

        // Top offset 51.03 is 1.8 cm, the same distance below the top edge as the header text on
        // the later pages.
        pdfShapes.TextShapes.Add(new PdfTextShape(PdfWidth / 2, PdfHeight - 51.03f,
            "Déclaration préalable de travaux piscine", FontSize_L, bold: true));

        pdfShapes.TextShapes.Add(new PdfTextShape(PdfWidth / 2, PdfHeight - 102.06f, "CERFA 13703-13", FontSize_L));

        // String concatenation treats null as empty, so a missing first or last name leaves only a
        // leading or trailing space rather than throwing.
        var projectOwnerFullName = projectOwner.FirstName + " " + projectOwner.LastName;

        pdfShapes.TextShapes.Add(new PdfTextShape(PdfWidth / 2, PdfHeight - 255.15f, "Maîtrise d'ouvrage", FontSize_L,
            bold: false, underline: true));
        pdfShapes.TextShapes.Add(new PdfTextShape(PdfWidth / 2, PdfHeight - 320.355f, projectOwnerFullName, FontSize_L, bold: true));

        pdfShapes.TextShapes.Add(new PdfTextShape(PdfWidth / 2, PdfHeight - 473.445f, "Maîtrise d'oeuvre :", FontSize_L,
            bold: false, underline: true));

        // Builder text starts 1.3 cm right of centre: 297.48 + 1.3 * 28.35 = 334.335, and is left
        // aligned from there.
        var x = PdfWidth / 2 + 1.3f * Cm;
        var builder_companyName = firstPage.Builder.CompanyName ?? string.Empty;
        var builder_streetAndName = firstPage.Builder.StreetNumber + ", " + firstPage.Builder.StreetName;
        var builder_placeName = firstPage.Builder.PlaceName ?? "";
        var builder_municipality = firstPage.Builder.Cp + " " + firstPage.Builder.Municipality;
        var builder_country = firstPage.Builder.Country ?? "";
        // Address lines are separated by "\n". Without a place name the block is "<number>,
        // <street>", then "<cp> <municipality>", then "<country>". A null StreetNumber or
        // StreetName still leaves the ", " separator.
        var builder_address = builder_streetAndName + "\n" + builder_municipality + "\n" + builder_country;
        // When a place name is present, it is inserted as its own line between the street line and
        // the postal code line.
        if (builder_placeName != string.Empty)
            builder_address = builder_streetAndName + "\n" + builder_placeName + "\n" + builder_municipality + "\n" +
                         builder_country;
        pdfShapes.TextShapes.Add(new PdfTextShape(x, PdfHeight - 586.845f, builder_companyName, FontSize_M,
            alignment: TextAlignment.LEFT, bold: true));
        pdfShapes.TextShapes.Add(new PdfTextShape(x, PdfHeight - 606.69f, builder_address, FontSize_M,
            alignment: TextAlignment.LEFT));

        float logoWidth = 6.0f;
        float logoHeight = 5.0f;

        // The logo is optional. With no LogoPath, the left half of the builder row stays empty.
        if (!string.IsNullOrEmpty(firstPage.LogoPath))
        {
            // A GUID makes the temp name unique for each call while keeping the source file's
            // extension.
            var logoPathTmp = Path.Combine(Path.GetTempPath(), "scaled_logo_" + Guid.NewGuid() +
                                                               Path.GetExtension(_projectManager.CurrentProject.FirstPage.LogoPath!));
            // The logo is rescaled into a temp copy that fits the 6 x 5 cm box, which is 170.1 x
            // 141.75 units.
            ImageHelper.CopyImageToFitPdfExport(_projectManager.CurrentProject.FirstPage.LogoPath, logoPathTmp, logoWidth * Cm,
                logoHeight * Cm);
            // The box's right edge sits 1.3 cm left of centre, mirroring the builder text: x =
            // 297.48 - 7.3 * 28.35 = 90.525.
            pdfShapes.ImageShapes.Add(new PdfImageShape(PdfWidth / 2 - (1.3f + logoWidth) * Cm, PdfHeight - 694.575f,
                logoWidth * Cm, logoHeight * Cm, logoPathTmp));
        }

        pdfShapes.TextShapes.Add(new PdfTextShape(PdfWidth / 2, PdfHeight - 788.13f,
            "Déclaration réalisée avec le logiciel RENTARA 3D", FontSize_S, color: Color.Gray));

        return pdfShapes;
    }

    /// <summary>
    /// Returns bare file names, without directories, of the entries whose name matches the pattern,
    /// ordered by the number in capture group 1. The pattern must define group 1 holding digits.
    /// Otherwise int.Parse throws FormatException for the first match sorted. An empty or
    /// non-matching input gives an empty list.
    /// </summary>
    public List<string> FilterFilesWhichMatchPattern(string[] files, string pattern)
    {
        var regex = new Regex(pattern);
        // Sorting on the parsed number gives numeric order. For example, with pattern
        // ^img_(\d+)\.png$, "img_10.png" and "img_2.png" come out as img_2 then img_10, where a
        // string sort would reverse them.
        var matchingFiles = files
            .Select(file => new { FileName = Path.GetFileName(file), Match = regex.Match(Path.GetFileName(file)) })
            .Where(x => x.Match.Success)
            .OrderBy(x => int.Parse(x.Match.Groups[1].Value))
            .Select(x => x.FileName)
            .ToArray();

        return matchingFiles.ToList();
    }

    /// <summary>
    /// Builds a page for one image of a view. The picture is a 548 x 594 snapshot of imagePath with
    /// the shapes visible on that image drawn over it, and the footer comes from
    /// "Footer-&lt;ImageName&gt;". LorveRelImageList must contain an entry whose CurrentView and
    /// ImageFilePath equal the arguments, because its Id and ImageName are read without a null
    /// check.
    /// </summary>
    public async Task<PdfShapesDTO> GetPdfShapesForImageList(string viewName, string imagePath)
    {
        float canvasWidth = 18.48f;
        float canvasHeight = 19.96f;

        var pdfShapes = new PdfShapesDTO();
        var firstPage = _projectManager.CurrentProject.FirstPage;


        // Add text shape for declaration lable
        float firstLineX = 4.3f;
        float firstLineY = 1.8f;
        var declarant = _projectManager.CurrentProject.Declarant;
        var land = declarant.LandAndProject;
        // The contact shown is the project owner when it has a first name. Otherwise it is the
        // declarant's individual. Each name part goes on its own line.
        var contactName = string.IsNullOrEmpty(_projectManager.CurrentProject.ProjectOwner.FirstName)
            ? declarant.Individual.FirstName + "\n" + declarant.Individual.LastName
            : _projectManager.CurrentProject.ProjectOwner.FirstName + "\n" + _projectManager.CurrentProject.ProjectOwner.LastName;
        var contactPhone = declarant.Individual.PhoneNumber ?? string.Empty;
        var contact = contactName + "\n" + contactPhone;
        // Header block: name lines, phone, a blank line, then land number and street, postal code
        // and town, and "France". It is placed at 4.3 cm from the left and 1.8 cm from the top, so
        // y = 841.92 - 51.03 = 790.89.
        var declarationText = $"{contact}\n\n{land.Number} {land.Street}\n{land.PostalCode} {land.Town}\nFrance";

        pdfShapes.TextShapes.Add(new PdfTextShape(firstLineX * Cm, PdfHeight - (firstLineY * Cm), declarationText,
            FontSize_S, bold: false));


        // Views that GetDPViewTitle does not know produce an empty title line at the same spot.
        var pdfName = GetDPViewTitle(viewName);
        pdfShapes.TextShapes.Add(new PdfTextShape(PdfWidth / 2, PdfHeight - 79.38f, pdfName, FontSize_S, bold: true));


        float logoWidth = 5.84f;
        float logoHeight = 4.27f;
        if (!string.IsNullOrEmpty(firstPage.LogoPath))
        {
            var logoPathTmp = Path.Combine(Path.GetTempPath(), "scaled_logo_" + Guid.NewGuid() +
                                                               Path.GetExtension(firstPage.LogoPath));
            ImageHelper.CopyImageToFitPdfExport(firstPage.LogoPath, logoPathTmp, logoWidth * Cm,
                logoHeight * Cm);
            // The header logo's 5.84 x 4.27 cm box is placed at 13.88 cm from the left, toward the
            // right margin.
            pdfShapes.ImageShapes.Add(new PdfImageShape(13.88f * Cm, PdfHeight - 152.523f,
                logoWidth * Cm, logoHeight * Cm, logoPathTmp));
        }

        // This LINQ query is deferred, so each FirstOrDefault and First below runs it again
        // against the live list.
        var rentaRaImage = _projectManager.CurrentProject.LorveRelImageList
            .Where(i => i.CurrentView == viewName && i.ImageFilePath == imagePath);
        // The snapshot file is named after the image entry's Id, so rendering the same image again
        // overwrites the earlier temp file.
        var snapshotImagePath =
            Path.Combine(Path.GetTempPath(),
                $"{rentaRaImage.FirstOrDefault().Id}.png");
        // The renderer is built and drawn on the Avalonia UI thread. Awaiting InvokeAsync with an
        // async lambda waits for TakeSnapShot to finish, so the file exists before its path goes
        // into the DTO.
        await Dispatcher.UIThread.InvokeAsync(async () =>
        {
            var canvasRenderer = new CanvasToImageRenderer();
            canvasRenderer.SetProjectManager(_projectManager);
            // This is a small canvas size. The map-based views render at 2192 x 2376, four times
            // larger in each direction.
            canvasRenderer.SetCanvasSize(548, 594);
            canvasRenderer.SetBackgroundImage(imagePath);
            // Shapes are chosen by the image's name, not by viewName. Any shape whose name
            // contains "footer" in any case is left off the picture, because its text is placed as
            // the page footer instead.
            canvasRenderer.SetShapelist(_projectManager.CurrentProject.ShapeList.Where(s =>
                    s.ViewVisibility.Contains(rentaRaImage.First().ImageName)
                    && !s.Name.ToLower().Contains("footer"))
                .ToList());
            await canvasRenderer.TakeSnapShot(snapshotImagePath);
        });

        // snapshotImagePath is already absolute, so Path.Combine returns it unchanged and the
        // folder path has no effect.
        var image = Path.Combine(_projectManager.CurrentProject.FolderPath, snapshotImagePath);
        // The picture frame is 18.48 x 19.96 cm (523.908 x 565.866 units), and its bottom edge
        // sits at a fixed 92 units above the page bottom.
        pdfShapes.ImageShapes.Add(new PdfImageShape(1.23f * Cm, 92f,
            canvasWidth * Cm, canvasHeight * Cm, image));
        var shape = _projectManager.CurrentProject.ShapeList
            .FirstOrDefault(shape => shape.Name == "Footer-" + rentaRaImage.FirstOrDefault().ImageName);
        // With no matching footer shape, an empty footer line is still added.
        var footerText = shape?.Text ?? string.Empty;
        pdfShapes.TextShapes.Add(new PdfTextShape(1.5f * Cm, PdfHeight - 773.955f, footerText, FontSize_S,
            alignment: TextAlignment.LEFT));

        return pdfShapes;
    }

    /// <summary>
    /// Builds the situation-plan page. It adds the shared header, a "Echelle: 1/&lt;scale&gt;" line
    /// and a map snapshot drawn at the view's stored geo scale. ViewGeoScales must hold viewName,
    /// or the indexer throws KeyNotFoundException.
    /// </summary>
    public async Task<PdfShapesDTO> GetPdfShapesForDp1(string viewName)
    {
        var firstPage = _projectManager.CurrentProject.FirstPage;
        var pdfShapes = new PdfShapesDTO();

        var firstLineX = 4.3f;
        var firstLineY = 1.8f;
        var declarant = _projectManager.CurrentProject.Declarant;
        var land = declarant.LandAndProject;
        var contactName = string.IsNullOrEmpty(_projectManager.CurrentProject.ProjectOwner.FirstName)
            ? declarant.Individual.FirstName + "\n" + declarant.Individual.LastName
            : _projectManager.CurrentProject.ProjectOwner.FirstName + "\n" + _projectManager.CurrentProject.ProjectOwner.LastName;
        var contactPhone = declarant.Individual.PhoneNumber ?? string.Empty;
        var contact = contactName + "\n" + contactPhone;
        var declarationText = $"{contact}\n\n{land.Number} {land.Street}\n{land.PostalCode} {land.Town}\nFrance";

        pdfShapes.TextShapes.Add(new PdfTextShape(firstLineX * Cm, PdfHeight - (firstLineY * Cm), declarationText,
            FontSize_S, bold: false));


        var pdfName = GetDPViewTitle(viewName);
        pdfShapes.TextShapes.Add(new PdfTextShape(PdfWidth / 2, PdfHeight - 79.38f, pdfName, FontSize_S, bold: true));

        // The stored scale serves twice: in the printed scale text and to pick and scale the
        // background map.
        var zoom = _projectManager.CurrentProject.ViewGeoScales[viewName];
        var zoomText = $"Echelle: 1/{zoom}";

        // Scale text sits 4.3 cm below the top (841.92 - 121.905 = 720.015), under the centred
        // title.
        pdfShapes.TextShapes.Add(new PdfTextShape(PdfWidth / 2, PdfHeight - 121.905f, zoomText, FontSize_S));


        float logoWidth = 5.84f;
        float logoHeight = 4.27f;
        if (!string.IsNullOrEmpty(firstPage.LogoPath))
        {
            var logoPathTmp = Path.Combine(Path.GetTempPath(), "scaled_logo_" + Guid.NewGuid() +
                                                               Path.GetExtension(firstPage.LogoPath));
            ImageHelper.CopyImageToFitPdfExport(firstPage.LogoPath, logoPathTmp, logoWidth * Cm,
                logoHeight * Cm);
            pdfShapes.ImageShapes.Add(new PdfImageShape(13.88f * Cm, PdfHeight - 152.523f,
                logoWidth * Cm, logoHeight * Cm, logoPathTmp));
        }

        float canvasWidth = 18.48f;
        float canvasHeight = 19.96f;
        var image = await RenderViewMapSnapshot(viewName, zoom);
        pdfShapes.ImageShapes.Add(new PdfImageShape(1.23f * Cm, 92f, canvasWidth * Cm,
            canvasHeight * Cm, image));
        // Unlike the image pages, the footer shape is looked up by view name, as
        // "Footer-<viewName>".
        var footerText = _projectManager.CurrentProject.ShapeList
            .FirstOrDefault(shape => shape.Name == "Footer-" + viewName)?.Text ?? string.Empty;
        pdfShapes.TextShapes.Add(new PdfTextShape(1.5f * Cm, PdfHeight - 773.955f, footerText, FontSize_S,
            alignment: TextAlignment.LEFT));

        return pdfShapes;
    }

    /// <summary>
    /// Renders the view's canvas map "&lt;project&gt;_WmsFR_&lt;scale&gt;.jpg" in the project folder, saved
    /// when the view showed it at that scale, with the view's shapes (footer aside), and returns the
    /// image's path in the temp folder.
    /// </summary>
    private async Task<string> RenderViewMapSnapshot(string viewName, int geoScale)
    {
        // The background is read from the project folder. For example, with project "P" and scale
        // 500, the file is "P_WmsFR_500.jpg". No download happens here.
        var backgroundImagePath = Path.Combine(_projectManager.CurrentProject.FolderPath,
            $"{_projectManager.CurrentProject.Name}_WmsFR_{geoScale}.jpg");
        // A fresh GUID name per call means repeated renders never overwrite each other.
        var snapshotImagePath =
            Path.Combine(Path.GetTempPath(),
                $"{Guid.NewGuid()}.png");
        await Dispatcher.UIThread.InvokeAsync(async () =>
        {
            var canvasRenderer = new CanvasToImageRenderer();
            canvasRenderer.SetProjectManager(_projectManager);
            // The large canvas is scaled into the same 18.48 x 19.96 cm frame as the 548 x 594
            // snapshots, so the map is stored at four times that resolution.
            canvasRenderer.SetCanvasSize(2192, 2376);
            canvasRenderer.SetBackgroundImage(backgroundImagePath);
            // Passing the scale lets the renderer place the geo-positioned shapes consistently
            // with the background's scale.
            canvasRenderer.SetGeoScale(geoScale);
            canvasRenderer.SetShapelist(_projectManager.CurrentProject.ShapeList.Where(s =>
                    s.ViewVisibility.Contains(viewName)
                    && !s.Name.ToLower().Contains("footer"))
                .ToList());
            await canvasRenderer.TakeSnapShot(snapshotImagePath);
        });
        // Returned only after the UI-thread render has completed, so callers can add the path to
        // the DTO right away.
        return snapshotImagePath;
    }

    /// <summary>
    /// Builds the mass-plan page. Its layout matches DP1, but the background is downloaded live for
    /// the current geo position and parcel instead of read from a saved file. ViewGeoScales must
    /// hold viewName, and CurrentGeoPosition and SelectedParcel must be set.
    /// </summary>
    public async Task<PdfShapesDTO> GetPdfShapesForDp2(string viewName)
    {
        var firstPage = _projectManager.CurrentProject.FirstPage;
        var pdfShapes = new PdfShapesDTO();

        var firstLineX = 4.3f;
        var firstLineY = 1.8f;
        var declarant = _projectManager.CurrentProject.Declarant;
        var land = declarant.LandAndProject;
        var contactName = string.IsNullOrEmpty(_projectManager.CurrentProject.ProjectOwner.FirstName)
            ? declarant.Individual.FirstName + "\n" + declarant.Individual.LastName
            : _projectManager.CurrentProject.ProjectOwner.FirstName + "\n" + _projectManager.CurrentProject.ProjectOwner.LastName;
        var contactPhone = declarant.Individual.PhoneNumber ?? string.Empty;
        var contact = contactName + "\n" + contactPhone;
        var declarationText = $"{contact}\n\n{land.Number} {land.Street}\n{land.PostalCode} {land.Town}\nFrance";

        pdfShapes.TextShapes.Add(new PdfTextShape(firstLineX * Cm, PdfHeight - (firstLineY * Cm), declarationText,
            FontSize_S, bold: false));


        var pdfName = GetDPViewTitle(viewName);
        pdfShapes.TextShapes.Add(new PdfTextShape(PdfWidth / 2, PdfHeight - 79.38f, pdfName, FontSize_S, bold: true));

        var zoom = _projectManager.CurrentProject.ViewGeoScales[viewName];
        var zoomText = $"Echelle: 1/{zoom}";

        pdfShapes.TextShapes.Add(new PdfTextShape(PdfWidth / 2, PdfHeight - 121.905f, zoomText, FontSize_S));

        float logoWidth = 5.84f;
        float logoHeight = 4.27f;
        if (!string.IsNullOrEmpty(firstPage.LogoPath))
        {
            var logoPathTmp = Path.Combine(Path.GetTempPath(), "scaled_logo_" + Guid.NewGuid() +
                                                               Path.GetExtension(firstPage.LogoPath));
            ImageHelper.CopyImageToFitPdfExport(firstPage.LogoPath, logoPathTmp, logoWidth * Cm,
                logoHeight * Cm);
            pdfShapes.ImageShapes.Add(new PdfImageShape(13.88f * Cm, PdfHeight - 152.523f,
                logoWidth * Cm, logoHeight * Cm, logoPathTmp));
        }

        float canvasWidth = 18.48f;
        float canvasHeight = 19.96f;
        // Download progress is forwarded under the "DP2" label. SetProgressReporter must be called
        // first, or Report hits a null reporter.
        var progressReporter = new Progress<double>(value => { _progressReporter.Report(new Tuple<string, double>("DP2", value)); });

        // The temp path is chosen outside the UI-thread lambda so the same value can be used after
        // the await.
        var snapshotImagePath =
            Path.Combine(Path.GetTempPath(),
                $"{Guid.NewGuid()}.png");
        await Dispatcher.UIThread.InvokeAsync(async () =>
        {
           var canvasRenderer = new CanvasToImageRenderer();
            canvasRenderer.SetProjectManager(_projectManager);
            canvasRenderer.SetCanvasSize(2192, 2376);

            // The download runs inside the UI-thread lambda, so the render waits for the image
            // before drawing.
            var service = new GeoImageService();
            var model = new GeoImageModel();
            // The bounding box comes from the view's scale and the current geo position. The false
            // flag is passed both here and to LoadGeoImagesAsync.
            var pixelBox = model.ComputeBBox(false, _projectManager.CurrentProject.ViewGeoScales[viewName],
                _projectManager.CurrentProject.CurrentGeoPosition.ToArray());
            // The last text argument joins the parcel's department code and municipality code with
            // no separator.
            var geoImage = await service.LoadGeoImagesAsync(false, pixelBox, 0, _projectManager.CurrentProject.SelectedParcel.Parcel.properties.departmentcode +
                                                                                _projectManager.CurrentProject.SelectedParcel.Parcel.properties.municipalitycode, progressReporter);
            
            // Here the background is whatever LoadGeoImagesAsync returned, not a path built in
            // this method.
            canvasRenderer.SetBackgroundImage(geoImage);
            canvasRenderer.SetGeoScale(_projectManager.CurrentProject.ViewGeoScales[viewName]);
            canvasRenderer.SetShapelist(_projectManager.CurrentProject.ShapeList.Where(s =>
                    s.ViewVisibility.Contains(viewName)
                    && !s.Name.ToLower().Contains("footer"))
                .ToList());
            
            await canvasRenderer.TakeSnapShot(snapshotImagePath);
        });

        // As in the other methods, combining with the absolute temp path leaves that path
        // unchanged.
        var image = Path.Combine(_projectManager.CurrentProject.FolderPath, snapshotImagePath);
        pdfShapes.ImageShapes.Add(new PdfImageShape(1.23f * Cm, 92f,
            canvasWidth * Cm, canvasHeight * Cm, image));


        var footerText = _projectManager.CurrentProject.ShapeList
            .FirstOrDefault(shape => shape.Name == "Footer-" + viewName)?.Text ?? string.Empty;
        pdfShapes.TextShapes.Add(new PdfTextShape(1.5f * Cm, PdfHeight - 773.955f, footerText, FontSize_S,
            alignment: TextAlignment.LEFT));

        return pdfShapes;
    }

    /// <summary>
    /// Builds the DP3 and DP6 pages. DP3 views place a saved picture from the project folder, while
    /// DP6 renders the first DP6 entry of LorveRelImageList and adds a captioned DP7 picture below
    /// it. The view-level footer is added after either branch.
    /// </summary>
    public async Task<PdfShapesDTO> GetPdfShapesForDp36(string viewName)
    {
        var firstPage = _projectManager.CurrentProject.FirstPage;
        var pdfShapes = new PdfShapesDTO();

        var firstLineX = 4.3f;
        var firstLineY = 1.8f;
        var declarant = _projectManager.CurrentProject.Declarant;
        var land = declarant.LandAndProject;
        var contactName = string.IsNullOrEmpty(_projectManager.CurrentProject.ProjectOwner.FirstName)
            ? declarant.Individual.FirstName + "\n" + declarant.Individual.LastName
            : _projectManager.CurrentProject.ProjectOwner.FirstName + "\n" + _projectManager.CurrentProject.ProjectOwner.LastName;
        var contactPhone = declarant.Individual.PhoneNumber ?? string.Empty;
        var contact = contactName + "\n" + contactPhone;
        var declarationText = $"{contact}\n\n{land.Number} {land.Street}\n{land.PostalCode} {land.Town}\nFrance";

        pdfShapes.TextShapes.Add(new PdfTextShape(firstLineX * Cm, PdfHeight - (firstLineY * Cm), declarationText,
            FontSize_S, bold: false));


        var pdfName = GetDPViewTitle(viewName);
        pdfShapes.TextShapes.Add(new PdfTextShape(PdfWidth / 2, PdfHeight - 79.38f, pdfName, FontSize_S, bold: true));

        var files = Directory.GetFiles(_projectManager.CurrentProject.FolderPath);


        float logoWidth = 5.84f;
        float logoHeight = 4.27f;
        if (!string.IsNullOrEmpty(firstPage.LogoPath))
        {
            var logoPathTmp = Path.Combine(Path.GetTempPath(), "scaled_logo_" + Guid.NewGuid() +
                                                               Path.GetExtension(firstPage.LogoPath));
            ImageHelper.CopyImageToFitPdfExport(firstPage.LogoPath, logoPathTmp, logoWidth * Cm,
                logoHeight * Cm);
            pdfShapes.ImageShapes.Add(new PdfImageShape(13.88f * Cm, PdfHeight - 152.523f,
                logoWidth * Cm, logoHeight * Cm, logoPathTmp));
        }

        // The file name is the part of viewName before the first dash. For example, both
        // "DP3-TRANS" and "DP3-LONG" read "DP3.png", and "DP6" reads "DP6.png".
        var pdfImagePath = Path.Combine(_projectManager.CurrentProject.FolderPath, $"{viewName.Split('-')[0]}.png");
        float canvasWidth = 18.48f;
        var canvasHeight = 19.96f;
        // DP6 gets a shorter frame and an extra image from DP7.png. DP3 uses the DP3 canvas image
        // "DP3.png" at full height.
        if (viewName == "DP6")
        {
            canvasHeight = 13.4f;
            var backgroundImagePath = Path.Combine(_projectManager.CurrentProject.FolderPath, "DP6.png");
            // Entries are matched only by CurrentView, so the first DP6 entry is used whatever its
            // file.
            var rentaRaImage =
                _projectManager.CurrentProject.LorveRelImageList.Where(i => i.CurrentView == "DP6");
            // Without a DP6 rentara image the page keeps only its header, title and logo. It
            // returns early and skips the footer as well.
            if (!rentaRaImage.Any())
                return pdfShapes;

            // Named after the entry's Id, so repeated DP6 exports reuse the same temp file.
            var snapshotImagePath =
                Path.Combine(Path.GetTempPath(),
                    $"{rentaRaImage.FirstOrDefault().Id}.png");
            await Dispatcher.UIThread.InvokeAsync(async () =>
            {
                var canvasRenderer = new CanvasToImageRenderer();
                canvasRenderer.SetProjectManager(_projectManager);
                // DP6 renders at a fixed geo scale of 500 rather than a value from ViewGeoScales.
                canvasRenderer.SetGeoScale(500);
                canvasRenderer.SetCanvasSize(548, 594);

                canvasRenderer.SetBackgroundImage(backgroundImagePath);

                canvasRenderer.SetShapelist(_projectManager.CurrentProject.ShapeList.Where(s =>
                        s.ViewVisibility.Contains(rentaRaImage.First().ImageName)
                        && !s.Name.ToLower().Contains("footer"))
                    .ToList());
                await canvasRenderer.TakeSnapShot(snapshotImagePath);
            });
            var image = Path.Combine(_projectManager.CurrentProject.FolderPath, snapshotImagePath);

            var resizedImagePath =
                Path.Combine(Path.GetTempPath(), $"apres_{Guid.NewGuid()}.png");
            // The snapshot is rescaled into a second temp file that fits 523.908 x 360 units. The
            // same 360 is used as the placed height, not canvasHeight times Cm.
            ImageHelper.CopyImageToFitPdfExport(image, resizedImagePath, canvasWidth * Cm, 360);
            // Placed with its bottom edge at 841.92 - 560.196 = 281.724, which leaves room below
            // for the caption and the DP7 picture.
            pdfShapes.ImageShapes.Add(new PdfImageShape(1.23f * Cm, PdfHeight - 560.196f,
                canvasWidth * Cm, 360, resizedImagePath));
            // Caption under the DP6 picture, centred at 4.6 cm from the left, beside the DP7
            // picture.
            var titleText = "AVANT";
            pdfShapes.TextShapes.Add(new PdfTextShape(4.6f * Cm, PdfHeight - 654.885f, titleText,
                FontSize_M, bold: true));
            // DP7.png is read directly from the project folder, with no render and no existence
            // check in this method.
            var dp7ImagePath = Path.Combine(_projectManager.CurrentProject.FolderPath, "DP7.png");
            float dp7ImageWidth = 7.83f;
            float dp7ImageHeight = 5.60f;
            // The 7.83 x 5.60 cm box (221.98 x 158.76 units) starts at 9.06 cm, right of the
            // caption.
            pdfShapes.ImageShapes.Add(new PdfImageShape(9.06f * Cm, PdfHeight - 733.98152f, dp7ImageWidth * Cm,
                dp7ImageHeight * Cm, dp7ImagePath));
            // Footer looked up by the DP6 image's name. The view-level footer below is added as
            // well, at the same position.
            var text = _projectManager.CurrentProject.ShapeList
                           .FirstOrDefault(shape => shape.Name == "Footer-" + rentaRaImage.FirstOrDefault().ImageName)?.Text ??
                       string.Empty;
            pdfShapes.TextShapes.Add(new PdfTextShape(1.5f * Cm, PdfHeight - 773.955f, text, FontSize_S,
                alignment: TextAlignment.LEFT));
        }
        else
        {
            // Non-DP6 views place the folder picture in the full 18.48 x 19.96 cm frame. Its
            // bottom is at 841.92 - 750.42452 = 91.49548, close to the 92 used elsewhere.
            pdfShapes.ImageShapes.Add(new PdfImageShape(1.23f * Cm, PdfHeight - 750.42452f, canvasWidth * Cm,
                canvasHeight * Cm, pdfImagePath));
        }


        // Added for every path that reaches here. Only the empty DP6 case returns before it.
        var viewFooterText = _projectManager.CurrentProject.ShapeList.FirstOrDefault(shape => shape.Name == "Footer-" + viewName)
                        ?.Text ??
                    string.Empty;
        pdfShapes.TextShapes.Add(new PdfTextShape(1.5f * Cm, PdfHeight - 773.955f, viewFooterText, FontSize_S,
            alignment: TextAlignment.LEFT));
        return pdfShapes;
    }

    /// <summary>
    /// Builds the DP7 and DP8 environment pages. When a LorveRelImageList entry for the view is
    /// flagged IsRentaRaImage, its render over the saved WMS map is shown. Otherwise the view's own
    /// map is rendered as for DP1, when a scale exists.
    /// </summary>
    public async Task<PdfShapesDTO> GetPdfShapesForDp78(string viewName)
    {
        var firstPage = _projectManager.CurrentProject.FirstPage;
        var pdfShapes = new PdfShapesDTO();

        var firstLineX = 4.3f;
        var firstLineY = 1.8f;
        var declarant = _projectManager.CurrentProject.Declarant;
        var land = declarant.LandAndProject;
        var contactName = string.IsNullOrEmpty(_projectManager.CurrentProject.ProjectOwner.FirstName)
            ? declarant.Individual.FirstName + "\n" + declarant.Individual.LastName
            : _projectManager.CurrentProject.ProjectOwner.FirstName + "\n" + _projectManager.CurrentProject.ProjectOwner.LastName;
        var contactPhone = declarant.Individual.PhoneNumber ?? string.Empty;
        var contact = contactName + "\n" + contactPhone;
        var declarationText = $"{contact}\n\n{land.Number} {land.Street}\n{land.PostalCode} {land.Town}\nFrance";

        pdfShapes.TextShapes.Add(new PdfTextShape(firstLineX * Cm, PdfHeight - (firstLineY * Cm), declarationText,
            FontSize_S, bold: false));


        var pdfName = GetDPViewTitle(viewName);
        pdfShapes.TextShapes.Add(new PdfTextShape(PdfWidth / 2, PdfHeight - 79.38f, pdfName, FontSize_S, bold: true));

        var files = Directory.GetFiles(_projectManager.CurrentProject.FolderPath);


        float logoWidth = 5.84f;
        float logoHeight = 4.27f;
        if (!string.IsNullOrEmpty(firstPage.LogoPath))
        {
            var logoPathTmp = Path.Combine(Path.GetTempPath(), "scaled_logo_" + Guid.NewGuid() +
                                                               Path.GetExtension(firstPage.LogoPath));
            ImageHelper.CopyImageToFitPdfExport(firstPage.LogoPath, logoPathTmp, logoWidth * Cm,
                logoHeight * Cm);
            pdfShapes.ImageShapes.Add(new PdfImageShape(13.88f * Cm, PdfHeight - 152.523f,
                logoWidth * Cm, logoHeight * Cm, logoPathTmp));
        }

        var pdfImagePath = Path.Combine(_projectManager.CurrentProject.FolderPath, $"_pdf{viewName}.png");
        float canvasWidth = 18.48f;
        var canvasHeight = 19.96f;
        // Both CurrentView and IsRentaRaImage must match. Entries without the flag fall through to
        // the map branch.
        var rentaRaImage =
            _projectManager.CurrentProject.LorveRelImageList.Where(i => i.CurrentView == viewName && i.IsRentaRaImage);
        if (rentaRaImage.Any())
        {
            // This branch reads ViewGeoScales[viewName] with the indexer, so a flagged entry for a
            // view without a stored scale throws KeyNotFoundException.
            var backgroundImagePath = Path.Combine(_projectManager.CurrentProject.FolderPath,
                $"{_projectManager.CurrentProject.Name}_WmsFR_{_projectManager.CurrentProject.ViewGeoScales[viewName]}.jpg");
            var snapshotImagePath =
                Path.Combine(Path.GetTempPath(),
                    $"{rentaRaImage.FirstOrDefault().Id}.png");
            if (rentaRaImage.Any())
            {
                await Dispatcher.UIThread.InvokeAsync(async () =>
                {
                    var canvasRenderer = new CanvasToImageRenderer();
                    canvasRenderer.SetProjectManager(_projectManager);
                    // The saved map is drawn at the small 548 x 594 size without SetGeoScale,
                    // unlike RenderViewMapSnapshot.
                    canvasRenderer.SetCanvasSize(548, 594);
                    canvasRenderer.SetBackgroundImage(backgroundImagePath);

                    canvasRenderer.SetShapelist(_projectManager.CurrentProject.ShapeList.Where(s =>
                            s.ViewVisibility.Contains(rentaRaImage.First().ImageName)
                            && !s.Name.ToLower().Contains("footer"))
                        .ToList());
                    await canvasRenderer.TakeSnapShot(snapshotImagePath);
                });

                var image = Path.Combine(_projectManager.CurrentProject.FolderPath, snapshotImagePath);
                pdfShapes.ImageShapes.Add(new PdfImageShape(1.23f * Cm, 92f, canvasWidth * Cm,
                    canvasHeight * Cm, image));
            }

            // Image-level footer, looked up by the first flagged entry's name.
            var footerText = _projectManager.CurrentProject.ShapeList
                .FirstOrDefault(shape => shape.Name == "Footer-" + rentaRaImage.First().ImageName)?.Text ?? string.Empty;
            pdfShapes.TextShapes.Add(new PdfTextShape(1.5f * Cm, PdfHeight - 773.955f, footerText, FontSize_S,
                alignment: TextAlignment.LEFT));
        }
        else if (_projectManager.CurrentProject.ViewGeoScales.TryGetValue(viewName, out var geoScale))
        {
            // Without a rentara image the page shows what the view's canvas shows, as DP1 does. A
            // view never opened has no scale and gets no picture.
            pdfShapes.ImageShapes.Add(new PdfImageShape(1.23f * Cm, 92f, canvasWidth * Cm, canvasHeight * Cm,
                await RenderViewMapSnapshot(viewName, geoScale)));
        }

        // The view-level footer is added in every case, after the image-level footer when one was
        // added.
        var text = _projectManager.CurrentProject.ShapeList.FirstOrDefault(shape => shape.Name == "Footer-" + viewName)
                       ?.Text ??
                   string.Empty;
        pdfShapes.TextShapes.Add(new PdfTextShape(1.5f * Cm, PdfHeight - 773.955f, text, FontSize_S,
            alignment: TextAlignment.LEFT));
        return pdfShapes;
    }

    /// <summary>
    /// Maps each supported view name to a title, one line per "\n", centred by the caller. DP3 has
    /// two variants, "-TRANS" and "-LONG", and names must match exactly, including case.
    /// </summary>
    private string GetDPViewTitle(string viewName)
    {
        switch (viewName)
        {
            case "DP1":
                return "DP1 \n PLAN DE SITUATION";
            case "DP2":
                return "DP2 \n PLAN DE MASSE";
            case "DP3-TRANS":
                return "DP3 \n PLAN DE COUPE \n TRANSVERSALE";
            case "DP3-LONG":
                return "DP3 \n PLAN DE COUPE \n LONGITUDINALE";
            case "DP6":
                return "DP6 \n INSERTION \n PAYSAGERE";
            case "DP7":
                return "DP7 \n ENVIRONNEMENT \n PROCHE";
            case "DP8":
                return "DP8 \n ENVIRONNEMENT \n LOINTAIN";
            // Any other name gets an empty title, and the caller still adds the empty text shape.
            default:
                return string.Empty;
        }
    }
}
