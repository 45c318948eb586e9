/*
 * Produces the project's PDF files and returns the path each one is written to. The first page,
 * the CERFA form and the per-view DP canvases are stamped onto template PDFs that must already be
 * in the system temp folder. The descriptive notice is laid out from scratch, and Combine merges
 * finished files into one. Shape content comes from IPdfShapesManager and is drawn by IPdfHelper,
 * while form values come from IPdfFieldsCreator and are written by SetFields. For DP6, DP7 and
 * DP8, several temporary single-view PDFs are built and then page-copied into the final file,
 * reporting progress along the way through the reporter that SetProgressReporter stores.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Controls.Notifications;
using CommunityToolkit.Mvvm.DependencyInjection;
using iText.Forms;
using iText.Kernel.Pdf;
using iText.Layout;
using iText.Layout.Element;
using iText.Layout.Properties;
using Microsoft.Extensions.Logging;
using CylaRix.Localization;
using BeltaBex.Helpers;
using BeltaBex.Models.LorveRelImage;
using BeltaBex.Models.PdfProcessing.Models.DTO;
using BeltaBex.Services.ProjectManager;
using Rectangle = iText.Kernel.Geom.Rectangle;

namespace BeltaBex.Services.PdfProcessing;

public class PdfDocumentsCreator : IPdfDocumentsCreator
{
    /// <summary>
    /// Every dependency is resolved from Ioc.Default when the instance is built, so the container
    /// must be configured before this class is constructed.
    /// </summary>
    private readonly ILogger<PdfGenerator> _myLogger = Ioc.Default.GetRequiredService<ILogger<PdfGenerator>>();
    private readonly IProjectManager _projectManager = Ioc.Default.GetRequiredService<IProjectManager>();
    private readonly IFileManager _fileManager = Ioc.Default.GetRequiredService<IFileManager>();
    private readonly IPdfHelper _pdfHelper = Ioc.Default.GetRequiredService<IPdfHelper>();
    private readonly IPdfFieldsCreator _pdfFieldsCreator = Ioc.Default.GetRequiredService<IPdfFieldsCreator>();
    private readonly IPdfShapesManager _pdfShapesManager = Ioc.Default.GetRequiredService<IPdfShapesManager>();

    /// <summary>
    /// Stays null until SetProgressReporter is called. Every report goes through ?., so without a
    /// reporter the progress updates are simply skipped.
    /// </summary>
    private IProgress<Tuple<string, double>> _progressReporter = null!;
    /// <summary>
    /// Base height unit for the notice's form fields. Each field there uses three units, which is
    /// 60.
    /// </summary>
    private const int FormFieldHeight = 20;
    
    
    public void SetProgressReporter(IProgress<Tuple<string, double>> progressReporter)
    {
        // Hands the same reporter to the shapes manager, so work done while building shapes can
        // report on the same channel.
        _pdfShapesManager?.SetProgressReporter(progressReporter);
        _progressReporter = progressReporter;
    }
    
    public bool Combine(IEnumerable<string> pdfs)
    {
        try
        {
            // The merged file always goes to the project folder, whatever the inputs' locations,
            // and any earlier file with this name is overwritten.
            var cerfaFileName = $"{_projectManager.CurrentProject.Name}_CERFA_13703.pdf";
            var exportPath = Path.Combine(_projectManager.CurrentProject.FolderPath, cerfaFileName);

            // The using declarations are disposed in reverse order when the try block ends.
            // cerfaPdf closes first and writes the merged pages, then the writer is released.
            using var pdfWriter = new PdfWriter(exportPath);

            using var cerfaPdf = new PdfDocument(pdfWriter);
            foreach (var pdf in pdfs)
            {
                using var pdfReader = new PdfReader(pdf);
                using var pdfDoc = new PdfDocument(pdfReader);
                // Pages are 1-based and the range is inclusive, so every page of each input is
                // appended, in the order the inputs are enumerated. PdfPageFormCopier carries the
                // form fields across with the pages.
                pdfDoc
                    .CopyPagesTo(1, pdfDoc.GetNumberOfPages(), cerfaPdf, new PdfPageFormCopier());
            }
        }
        catch (Exception ex)
        {
            // Every exception, whatever its cause, leads to this same notification and a false
            // return, so callers only learn that the merge failed.
            NotificationHelper.ShowNotification(
                locale.Notification_GeneratePdf_Title_ExportPdf, 
                    locale.Notification_GeneratePdf_Error_FileLocked,
                    NotificationType.Error);
            
            return false;
        }
        return true;
    }

    public string CreateFirstPageDocument(bool isTemporaryPdf = false)
    {
        var temporaryDirectoryPath = Path.GetTempPath();

        // The template is read from the temp folder, not from the project, so it has to be placed
        // there before this runs.
        var templatePdfPath = Path.Combine(temporaryDirectoryPath, "Canvas_FirstPage_Template.pdf");

        var outputFileName = $"{_projectManager.CurrentProject?.Name}_Page_de_garde.pdf";
        
        var outputDirectoryPath = isTemporaryPdf ? temporaryDirectoryPath : _projectManager.CurrentProject.FolderPath;
        
        var outputPdfPath = Path.Combine(outputDirectoryPath, outputFileName);

        var pdfWriter = new PdfWriter(outputPdfPath);
        var pdfReader = new PdfReader(templatePdfPath);
        var pdfDocument = new PdfDocument(pdfReader, pdfWriter);

        // Wrapping a reader+writer PdfDocument lets the shapes be drawn over the template's
        // existing page. Closing the Document also closes the PdfDocument and writes the output.
        var document = new Document(pdfDocument);

        var pdfShapesDto = _pdfShapesManager.GetPdfShapesForFirstPage();

        _pdfHelper.AddPdfShapesToDoc(pdfShapesDto, document);

        document.Close();
        return outputPdfPath;
    }
    
    public string CreateCerfaDocument(bool isTemporaryPdf = false)
    {
        var outputFileName = $"{_projectManager.CurrentProject?.Name}_CERFA.pdf";
        const string templatePdfName = "cerfa_13703-13.pdf";
        var templatePdfPath = Path.Combine(Path.GetTempPath(), templatePdfName);

        if (string.IsNullOrWhiteSpace(templatePdfPath))
            return string.Empty;

        
        var outputPdfPath = Path.Combine(isTemporaryPdf ? Path.GetTempPath() : _projectManager.CurrentProject.FolderPath, outputFileName);

        // Any earlier output is deleted first, and the call blocks on the task. If the deletion
        // fails, an empty string is returned instead of a path, so callers must check for it.
        if (!_fileManager.DeleteFile(outputPdfPath).Result)
        {
            _myLogger.LogError("Unable to delete existing output PDF File. Close the PDF if it is already in use.");
            return string.Empty;
        }
        
        // The template is opened in stamping mode, so the output is the template's form with only
        // the field values changed.
        var pdfReader = new PdfReader(templatePdfPath);
        var pdfWriter = new PdfWriter(outputPdfPath);
        var pdfDocument = new PdfDocument(pdfReader, pdfWriter);
        
        var fieldList = _pdfFieldsCreator.GetDeclarantData();
        // Values are matched to the template's fields by exact name, and a name missing from the
        // template is skipped.
        SetFields(pdfDocument, fieldList);
        
        pdfDocument.Close();

        return outputPdfPath;
    }

    public async Task<string> CreateDpCanvasDocument(string dpNumber, bool isTemporaryPdf = false)
    {
        // The four DP1–DP3 names share one template-based builder, while DP7 and DP8 share the
        // multi-page builder. Any other name yields null, not an empty string.
        return dpNumber switch
        {
            "DP1" or "DP2" or "DP3-LONG" or "DP3-TRANS" => await CreateCanvasDocumentDP123(dpNumber, isTemporaryPdf),
            "DP6" => await CreateCanvasDocumentDp6(dpNumber, isTemporaryPdf),
            "DP7" => await CreateCanvasDocumentDp78(dpNumber, isTemporaryPdf),
            "DP8" => await CreateCanvasDocumentDp78(dpNumber, isTemporaryPdf),
            _ => null
        };
    }

    /// <summary>
    /// Builds a single page: the DP template with the shapes for one view drawn on it.
    /// </summary>
    private async Task<string> CreateCanvasDocumentDP123(string dpNumber, bool isTemporaryPdf = false)
    {
        var outputFileName = $"{_projectManager.CurrentProject?.Name}_{dpNumber ?? ""}.pdf";
        
        var temporaryDirectoryPath = Path.GetTempPath();

        var templatePdfPath = Path.Combine(temporaryDirectoryPath, "Canvas_DP_Template.pdf");
        
        var outputDirectoryPath = isTemporaryPdf ? temporaryDirectoryPath : _projectManager.CurrentProject.FolderPath;
        
        var outputPdfPath = Path.Combine(outputDirectoryPath, outputFileName);
        var pdfWriter = new PdfWriter(outputPdfPath);
        var pdfReader = new PdfReader(templatePdfPath);
        var pdfDocument = new PdfDocument(pdfReader, pdfWriter);

        var document = new Document(pdfDocument);

        
        PdfShapesDTO pdfShapesDto = null;
        switch (dpNumber)
        {
            case "DP1":
                pdfShapesDto = await _pdfShapesManager.GetPdfShapesForDp1(dpNumber);
                break;
            case "DP2":
                pdfShapesDto = await _pdfShapesManager.GetPdfShapesForDp2(dpNumber);
                break;
            case "DP3-LONG":
            case "DP3-TRANS":
                // Both DP3 variants use the same shape source, and the name passed in is what
                // tells them apart.
                pdfShapesDto = await _pdfShapesManager.GetPdfShapesForDp36(dpNumber);
                break;
        }
        
        // Shapes stay null only when dpNumber is none of the four names above. In that case the
        // output is an unchanged copy of the template.
        if(pdfShapesDto is not null)
            _pdfHelper.AddPdfShapesToDoc(pdfShapesDto, document);

        pdfDocument.Close();
        
        return outputPdfPath;
    }

    /// <summary>
    /// Builds the DP6 file in two steps: first the rentara (satellite) page and one page per
    /// screenshot as temporary PDFs, then all of them copied into one document in that order.
    /// </summary>
    private async Task<string> CreateCanvasDocumentDp6(string dpNumber, bool isTemporaryPdf = false)
    {
        // Progress denominator is DP6 image count * 2: each non-rentara image is reported twice
        // (once when rendered, once when copied) and the rentara image once on creation and once
        // on copy. With no DP6 image the rentara page is still made, header only, as one image.
        double numberOfImages = (Math.Max(_projectManager.CurrentProject.LorveRelImageList
                .Where(image => image.CurrentView == dpNumber).Count(), 1) * 2);

        // Example: one rentara image and two screenshots give a count of 3, doubled to 6 steps of
        // 1/6 each. One creation report, two render reports and three copy reports bring the total
        // to 1.0.
        var percentagePerImage = 1f / numberOfImages;
        var percentage = 0.0;
        
        var outputFileName = $"{_projectManager.CurrentProject?.Name}_{dpNumber ?? ""}.pdf";
        var outputDirectoryPath = isTemporaryPdf ? Path.GetTempPath() : _projectManager.CurrentProject.FolderPath;
        var outputPdfPath = Path.Combine(outputDirectoryPath, outputFileName);
        var pdfWriter = new PdfWriter(outputPdfPath);
        var pdfDocument = new PdfDocument(pdfWriter);
        var document = new Document(pdfDocument);

        // Stays empty when the view has images but none of them is rentara. That keeps the rentara
        // page out of the merge list further down.
        var outputPdfWithSatelliteImage = string.Empty;
        
        /* Create PDF for Image A (also when the view has no image, so the document has a page) */
        if (_projectManager.CurrentProject.LorveRelImageList
            .Where(image => image.CurrentView == dpNumber && image.IsRentaRaImage).ToList().Any()
            || !_projectManager.CurrentProject.LorveRelImageList.Any(image => image.CurrentView == dpNumber))
        {
            // The temp name is fixed per project and view, so each run overwrites the previous
            // rentara page instead of adding a new file.
            var satelliteFileName = $"{_projectManager.CurrentProject?.Name}_{dpNumber ?? ""}_1.pdf";
            outputPdfWithSatelliteImage = Path.Combine(Path.GetTempPath(), satelliteFileName);

            var templatePdfPath = Path.Combine(Path.GetTempPath(), "Canvas_DP_Template.pdf");
            var localPdfWriter = new PdfWriter(outputPdfWithSatelliteImage);
            var localPdfReader = new PdfReader(templatePdfPath);
            var localPdfDocument = new PdfDocument(localPdfReader, localPdfWriter);
            var localDocument = new Document(localPdfDocument);

            var pdfShapesDto = await _pdfShapesManager.GetPdfShapesForDp36(dpNumber);

            _pdfHelper.AddPdfShapesToDoc(pdfShapesDto, localDocument);

            // The temp file must be closed here, because the merge loop below reopens it for
            // reading.
            localDocument.Close();
            localPdfDocument.Close();

            percentage += percentagePerImage;
            _progressReporter?.Report(new Tuple<string, double>(dpNumber, percentage));
        }
        
        /* Create PDF for images B1, B2, B3, B4 */
        var pdfImageList = new List<string>();
        
        //Add the satellite image if it exist
        if(!string.IsNullOrEmpty(outputPdfWithSatelliteImage))
            pdfImageList.Add(outputPdfWithSatelliteImage);

        
        //Add the map screenshots
        var pdfPathList = _projectManager.CurrentProject?.LorveRelImageList
            .Where(image => image.CurrentView == "DP6" && !image.IsRentaRaImage).Select(x => x.ImageFilePath).ToList();

        // Each screenshot gets its own template-based temp PDF. Its path is queued after the
        // rentara page, so the screenshots follow it in list order.
        foreach (var s in pdfPathList)
        {
            var pathOut = await CreateImageListDocument("DP6", s, true);
            pdfImageList.Add(pathOut);
            
            percentage += percentagePerImage;
            _progressReporter?.Report(new Tuple<string, double>(dpNumber, percentage));
        }


        // Pages are appended in list order, rentara page first. PdfPageFormCopier keeps any form
        // fields on the copied pages.
        foreach (var pdfImage in pdfImageList)
        {
            using var pdfReader = new PdfReader(pdfImage);
            using var pdfDoc = new PdfDocument(pdfReader);
            pdfDoc
                .CopyPagesTo(1, pdfDoc.GetNumberOfPages(), pdfDocument, new PdfPageFormCopier());
            
            percentage += percentagePerImage;
            _progressReporter?.Report(new Tuple<string, double>(dpNumber, percentage));
        }
        
        // Closing the target document is what writes the merged file. Until then, the pages copied
        // into it exist only in memory.
        pdfDocument.Close();
        return outputPdfPath;
    }

    
    private async Task<string> CreateCanvasDocumentDp78(string dpNumber, bool isTemporaryPdf = false)
    {
        // Unlike the DP6 builder, this one throws when no project is open, before any file is
        // created.
        if(_projectManager.CurrentProject == null)
            throw new ArgumentNullException(nameof(_projectManager.CurrentProject));
        
        // Progress denominator: every image counts twice, once when made and once when copied.
        // Example: one rentara image and three screenshots give 1*2 + 3*2 = 8 steps, 0.125 each.
        // With no image for this view the page made from the view's canvas counts as one.
        double numberOfImages = Math.Max(_projectManager.CurrentProject.LorveRelImageList
            .Count(i => i.CurrentView == dpNumber), 1) * 2;

        var percentagePerImage = 1f / numberOfImages;
        var percentage = 0.0;

        
        
        var outputFileName = $"{_projectManager.CurrentProject?.Name}_{dpNumber ?? ""}.pdf";
        var outputDirectoryPath = isTemporaryPdf ? Path.GetTempPath() : _projectManager.CurrentProject.FolderPath;
        var outputPdfPath = Path.Combine(outputDirectoryPath, outputFileName);
        
        var pdfWriter = new PdfWriter(outputPdfPath);
        var pdfDocument = new PdfDocument(pdfWriter);
        var document = new Document(pdfDocument);

        var outputPdfWithSatelliteImage = string.Empty;
        
        /* Create PDF for Image A (from the view's canvas when the view has no image) */
        if (_projectManager.CurrentProject.LorveRelImageList
            .Where(image => image.CurrentView == dpNumber && image.IsRentaRaImage).ToList().Any()
            || !_projectManager.CurrentProject.LorveRelImageList.Any(image => image.CurrentView == dpNumber))
        {
            var satelliteFileName = $"{_projectManager.CurrentProject?.Name}_{dpNumber ?? ""}_1.pdf";
            outputPdfWithSatelliteImage = Path.Combine(Path.GetTempPath(), satelliteFileName);
            
            var templatePdfPath = Path.Combine(Path.GetTempPath(), "Canvas_DP_Template.pdf");
            var localPdfWriter = new PdfWriter(outputPdfWithSatelliteImage);
            var localPdfReader = new PdfReader(templatePdfPath);
            var localPdfDocument = new PdfDocument(localPdfReader, localPdfWriter);
            var localDocument = new Document(localPdfDocument);

            
            // The rentara page's shapes come from the DP7/DP8 source, so here the name picks
            // between the two views. The DP6 builder uses the DP3/DP6 source instead.
            var pdfShapesDto = await _pdfShapesManager.GetPdfShapesForDp78(dpNumber);

            _pdfHelper.AddPdfShapesToDoc(pdfShapesDto, localDocument);
            
            localDocument.Close();
            localPdfDocument.Close();
            
            percentage += percentagePerImage;
            _progressReporter?.Report(new Tuple<string, double>(dpNumber, percentage));
        }
        
        /* Create PDF for images B1, B2, B3, B4 */
        var pdfImageList = new List<string>();
        
        //Add the satellite image if it exist
        if(!string.IsNullOrEmpty(outputPdfWithSatelliteImage))
            pdfImageList.Add(outputPdfWithSatelliteImage);

        
        //Add the map screenshots
        var pdfPathList = _projectManager.CurrentProject.LorveRelImageList
            .Where(image => image.CurrentView == dpNumber && !image.IsRentaRaImage).Select(x => x.ImageFilePath).ToList();

        // The screenshots are filtered by the given view name, so DP7 and DP8 each collect only
        // their own images.
        foreach (var s in pdfPathList)
        {
            var pathOut = await CreateImageListDocument(dpNumber, s, true);
            pdfImageList.Add(pathOut);
            
            percentage += percentagePerImage;
            _progressReporter?.Report(new Tuple<string, double>(dpNumber, percentage));
        }
        
        
        // The merge is the same as in DP6: the rentara page first, then one page per screenshot,
        // each step reported as progress.
        foreach (var pdfImage in pdfImageList)
        {
            using var pdfReader = new PdfReader(pdfImage);
            using var pdfDoc = new PdfDocument(pdfReader);
            pdfDoc
                .CopyPagesTo(1, pdfDoc.GetNumberOfPages(), pdfDocument, new PdfPageFormCopier());
            
            percentage += percentagePerImage;
            _progressReporter?.Report(new Tuple<string, double>(dpNumber, percentage));
        }

        pdfDocument.Close();
        return outputPdfPath;
    }

    /// <summary>
    /// Renders one image onto the DP template as its own PDF. The caller merges these files and
    /// does not reuse them after that.
    /// </summary>
    private async Task<string> CreateImageListDocument(string viewName, string imagePath, bool isTemporaryPdf = false)
    {
        // A new Guid in the name keeps the outputs apart, so several images of the same view never
        // overwrite each other.
        var outputFileName = $"{_projectManager.CurrentProject?.Name}_{viewName}_image_{Guid.NewGuid().ToString()}.pdf";
        var temporaryDirectoryPath = Path.GetTempPath();
        var templatePdfPath = Path.Combine(temporaryDirectoryPath, "Canvas_DP_Template.pdf");
        var outputDirectoryPath = isTemporaryPdf ? temporaryDirectoryPath : _projectManager.CurrentProject.FolderPath;
        var outputPdfPath = Path.Combine(outputDirectoryPath, outputFileName);

        var pdfWriter = new PdfWriter(outputPdfPath);
        var pdfReader = new PdfReader(templatePdfPath);
        var pdfDocument = new PdfDocument(pdfReader, pdfWriter);
        var document = new Document(pdfDocument);

        var pdfShapesDto = await _pdfShapesManager.GetPdfShapesForImageList(viewName, imagePath);
        _pdfHelper.AddPdfShapesToDoc(pdfShapesDto, document);

        pdfDocument.Close();
        return outputPdfPath;
    }

    public string CreateDescriptiveNoticeDocument(bool isTemporaryPdf = false)
    {
        var outputFileName = $"{_projectManager.CurrentProject.Name}_Descriptive Notice.pdf";
        var outputDirectoryPath = isTemporaryPdf ? Path.GetTempPath() : _projectManager.CurrentProject.FolderPath;
        var outputPdfPath = Path.Combine(outputDirectoryPath, outputFileName);
        // A blank document with no template, using iText's default page size. Everything on the
        // page is added below.
        var pdfDocument = new PdfDocument(new PdfWriter(outputPdfPath));
        var document = new Document(pdfDocument);
        // The page area inside the margins. Its width gives each form field the full usable line
        // width.
        var pageEffectiveArea = document.GetPageEffectiveArea(pdfDocument.GetDefaultPageSize());

        document.Add(_pdfHelper.CreateTitle("Notice descriptive"));

        document.Add(_pdfHelper.CreateDescription("Si votre projet porte sur des travaux nécessaires à la réalisation d'une opération de restauration immobilière ou sur un immeuble inscrit au titre des monuments historiques, sur un immeuble situé dans le périmètre d'un site patrimonial remarquable ou abords des monuments historiques ou dans un cœur de parc national"));
        document.Add(_pdfHelper.LineBreak);

        document.Add(_pdfHelper.CreateFieldLabel("Description du project", 0f));
        // The field names given here are the keys that SetFields later matches against
        // GetDescriptiveNoticeData, so the two must stay identical.
        document.Add(_pdfHelper.CreateFormField("DN_project_description", FormFieldHeight * 3, pageEffectiveArea.GetWidth()));
        document.Add(_pdfHelper.LineBreak);

        document.Add(_pdfHelper.CreateFieldLabel("Description des matériaux et des couleurs", 0f));
        document.Add(_pdfHelper.CreateFormField("DN_materials_and_colors_description", FormFieldHeight * 3, pageEffectiveArea.GetWidth()));
        document.Add(_pdfHelper.LineBreak);

        document.Add(_pdfHelper.CreateFieldLabel("Description de la construction ou du type de pause", 0f));
        document.Add(_pdfHelper.CreateFormField("DN_construction_or_break_type_description", FormFieldHeight * 3, pageEffectiveArea.GetWidth()));
        document.Add(_pdfHelper.LineBreak);

        document.Add(_pdfHelper.CreateFieldLabel("Description des espaces verts, des plantations", 0f));
        document.Add(_pdfHelper.CreateFormField("DN_green_spaces_description", FormFieldHeight * 3, pageEffectiveArea.GetWidth()));
        document.Add(_pdfHelper.LineBreak);

        document.Add(_pdfHelper.CreateFieldLabel("Information complémentaire", 0f));
        document.Add(_pdfHelper.CreateFormField("DN_additional_information", FormFieldHeight * 3, pageEffectiveArea.GetWidth()));
        
        var pageNumbers = new Paragraph();
        
        // The footer text is the fixed "1 / 1", with the first part created with true.
        pageNumbers.AddAll(
            [
                _pdfHelper.CreateText("1", true),
                _pdfHelper.CreateText(" / 1")
            ]);

        // The footer is centred by hand as (page width − text width) / 2. Example: a 595-wide page
        // and a 25-wide footer give x = 285. It is anchored by its top at the bottom margin of the
        // last page.
        document.ShowTextAligned(pageNumbers, (pdfDocument.GetDefaultPageSize().GetWidth() - _pdfHelper.GetParagraphWidth(document, pageNumbers)) / 2, document.GetBottomMargin(), pdfDocument.GetNumberOfPages(), TextAlignment.LEFT, VerticalAlignment.TOP, 0);
        // The separator line sits one footer height above that anchor. Example: a 36 margin and a
        // 14 footer height put it at y = 50, running from the left to the right edge of the
        // effective area.
        var y = document.GetBottomMargin() + _pdfHelper.GetParagraphHeight(document, pageNumbers);
        _pdfHelper.DrawLine(pdfDocument.GetLastPage(), pageEffectiveArea.GetLeft(), y, pageEffectiveArea.GetRight(), y);

        var descriptiveNoticeFieldValues = _pdfFieldsCreator.GetDescriptiveNoticeData();
        // Values are set only after every field has been added to the document, since SetFields
        // looks them up in the document's form.
        SetFields(pdfDocument, descriptiveNoticeFieldValues);

        document.Close();
        return outputPdfPath;
    }

    /// <summary>
    /// Fills form fields by exact, case-sensitive name. The false argument asks for the existing
    /// form instead of creating a new one.
    /// </summary>
    private static void SetFields(PdfDocument pdfDocument, IEnumerable<KeyValuePair<string, string>> fieldValues)
    {
        var acroForm = PdfAcroForm.GetAcroForm(pdfDocument, false);
        var formFields = acroForm.GetAllFormFields().ToList();

        foreach (var fieldValue in fieldValues)
        {
            // When no field has the key, Find returns a default pair whose Value is null, so
            // unknown keys are ignored. If a key appears twice in fieldValues, the later value
            // wins.
            formFields.Find(pair => pair.Key == fieldValue.Key).Value?.SetValue(fieldValue.Value);
        }
    }
}
