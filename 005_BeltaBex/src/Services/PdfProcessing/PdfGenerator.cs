/*
 * Produces the selected project documents in a fixed order on a thread-pool task, collecting each
 * returned path, and can merge them into one file. It first counts the documents that will be
 * made, giving each an equal share of overall progress. A synchronous local reporter turns
 * per-document fractions from the documents creator into an overall fraction. That fraction goes
 * to whatever reporter SetProgressReporter stored. DP3 counts as zero, one or two documents,
 * depending on the project's completed view statuses.
 */
using CommunityToolkit.Mvvm.DependencyInjection;
using Microsoft.Extensions.Logging;
using BeltaBex.Models.PdfProcessing;
using BeltaBex.Services.ProjectManager;

namespace BeltaBex.Services.PdfProcessing;

public class PdfGenerator : IPdfGenerator
{
    private readonly IProjectManager _projectManager = Ioc.Default.GetRequiredService<IProjectManager>();
    private readonly IPdfDocumentsCreator _pdfDocumentsCreator = Ioc.Default.GetRequiredService<IPdfDocumentsCreator>();

    /// <summary>
    /// Null until SetProgressReporter is called; while null, progress is computed but not
    /// forwarded.
    /// </summary>
    private IProgress<Tuple<string, double>>? _progressReporter;

    private static readonly ILogger<PdfGenerator> MyLogger = Ioc.Default.GetRequiredService<ILogger<PdfGenerator>>();

    public void SetProgressReporter(IProgress<Tuple<string, double>> progressReporter)
    {
        _progressReporter = progressReporter;
    }

    public async Task<bool> GeneratePdf(PdfGenerationSettings pdfGenerationSettings)
    {
        // Task.Run moves the whole sequence, including the awaited canvas documents, off the
        // caller's thread.
        return await Task.Run(async () =>
        {
            var pdfs = new List<string>();

            // This count must equal the number of doneFileCount increments below, so that the
            // shares add up to 1. That is why the same conditions are repeated in both passes.
            int printedFileCount = 0;
            if (pdfGenerationSettings.ShouldPrintFirstPage)
            {
                printedFileCount++;
            }

            if (pdfGenerationSettings.ShouldPrintCerfa)
            {
                printedFileCount++;
            }

            if (pdfGenerationSettings.ShouldPrintDp1)
            {
                printedFileCount++;
            }

            if (pdfGenerationSettings.ShouldPrintDp2)
            {
                printedFileCount++;
            }

            if (pdfGenerationSettings.ShouldPrintDp3)
            {
                bool dp3LongStatus = false;
                // A null project or a missing key leaves the flag false, so that DP3 variant is
                // neither counted nor printed.
                _projectManager.CurrentProject?.CompletedViewStatuses.TryGetValue("DP3", out dp3LongStatus);

                if (dp3LongStatus)
                {
                    printedFileCount++;
                }

                bool dp3TransStatus = false;
                _projectManager.CurrentProject?.CompletedViewStatuses.TryGetValue("DP3-TRANS", out dp3TransStatus);

                if (dp3TransStatus)
                {
                    printedFileCount++;
                }
            }

            if (pdfGenerationSettings.ShouldPrintDp6)
            {
                printedFileCount++;
            }

            if (pdfGenerationSettings.ShouldPrintDp7)
            {
                printedFileCount++;
            }

            if (pdfGenerationSettings.ShouldPrintDp8)
            {
                printedFileCount++;
            }

            if (pdfGenerationSettings.ShouldPrintDescriptiveNotice)
            {
                printedFileCount++;
            }

            // With four documents selected, each gets 0.25. With none selected, the double
            // division gives infinity rather than throwing, but no branch then reports progress.
            var singleFilePercentage = 1.0 / printedFileCount;
            double percentage = 0;
            int doneFileCount = 0;
            // A synchronous reporter makes the callback see doneFileCount as it is at the moment
            // of Report. Without it, the callback could run later and read a count that has
            // already moved on.
            IProgress<Tuple<string, double>> localProgressReporter = new SynchronousProgress<Tuple<string, double>>(value =>
            {
                // Overall progress equals finished files plus the fraction of the current one, for
                // example 2 * 0.25 + 0.25 * 0.5 = 0.625. The callback runs within Report, before
                // doneFileCount is incremented.
                percentage = doneFileCount * singleFilePercentage + singleFilePercentage * value.Item2;
                _progressReporter?.Report(new Tuple<string, double>(value.Item1, percentage));
            });
            // From here on, the documents creator reports through the local reporter, so its
            // fractions are scaled to the current document's share.
            _pdfDocumentsCreator.SetProgressReporter(localProgressReporter);


            // Generate selected pdf
            if (pdfGenerationSettings.ShouldPrintFirstPage)
            {
                MyLogger.LogInformation("Printing first page");
                pdfs.Add(_pdfDocumentsCreator.CreateFirstPageDocument(pdfGenerationSettings.ShouldPrintSingleDocument));
                // Reporting 1.0 before the increment gives (done + 1) × share, marking this
                // document as finished. With 0 done and a 0.25 share, the overall value is 0.25.
                localProgressReporter.Report(new Tuple<string, double>("Page de garde", 1.0));
                doneFileCount++;
            }

            if (pdfGenerationSettings.ShouldPrintCerfa)
            {
                MyLogger.LogInformation("Printing CERFA");
                pdfs.Add(_pdfDocumentsCreator.CreateCerfaDocument(pdfGenerationSettings.ShouldPrintSingleDocument));
                localProgressReporter.Report(new Tuple<string, double>("CERFA", 1.0));
                doneFileCount++;
            }

            if (pdfGenerationSettings.ShouldPrintDp1)
            {
                MyLogger.LogInformation("Printing DP1");
                string pdfDp = await _pdfDocumentsCreator.CreateDpCanvasDocument(
                    "DP1", pdfGenerationSettings.ShouldPrintSingleDocument);
                pdfs.Add(pdfDp);
                localProgressReporter.Report(new Tuple<string, double>("DP1", 1.0));
                doneFileCount++;
            }

            // DP2 makes no closing report of its own, unlike DP1. DP6, DP7 and DP8 are the same,
            // so the overall value for these moves only through what the creator reports or the
            // next document's report.
            if (pdfGenerationSettings.ShouldPrintDp2)
            {
                MyLogger.LogInformation("Printing DP2");
                string pdfDp = await _pdfDocumentsCreator.CreateDpCanvasDocument(
                    "DP2", pdfGenerationSettings.ShouldPrintSingleDocument);
                pdfs.Add(pdfDp);
                doneFileCount++;
            }

            if (pdfGenerationSettings.ShouldPrintDp3)
            {
                // Statuses are read again here. The printed set matches the count only if they
                // have not changed since the counting pass.
                bool dp3LongStatus = false;
                _projectManager.CurrentProject?.CompletedViewStatuses.TryGetValue("DP3", out dp3LongStatus);
                if (dp3LongStatus)
                {
                    MyLogger.LogInformation("Printing DP3-LONG");
                    string pdfDp3Long = await _pdfDocumentsCreator.CreateDpCanvasDocument(
                        "DP3-LONG", pdfGenerationSettings.ShouldPrintSingleDocument);
                    pdfs.Add(pdfDp3Long);
                    // A DP3 variant reports half of its share. With 2 done and a 0.25 share, the
                    // overall value is 0.625.
                    localProgressReporter.Report(new Tuple<string, double>("DP3", 0.5));
                    doneFileCount++;
                }

                bool dp3TransStatus = false;
                _projectManager.CurrentProject?.CompletedViewStatuses.TryGetValue("DP3-TRANS", out dp3TransStatus);
                if (dp3TransStatus)
                {
                    MyLogger.LogInformation("Printing DP3-TRANS");
                    string pdfDp3Trans = await _pdfDocumentsCreator.CreateDpCanvasDocument(
                        "DP3-TRANS", pdfGenerationSettings.ShouldPrintSingleDocument);
                    pdfs.Add(pdfDp3Trans);
                    localProgressReporter.Report(new Tuple<string, double>("DP3", 0.5));
                    doneFileCount++;
                }
            }

            if (pdfGenerationSettings.ShouldPrintDp6)
            {
                MyLogger.LogInformation("Printing DP6");
                string pdfDp = await _pdfDocumentsCreator.CreateDpCanvasDocument(
                    "DP6", pdfGenerationSettings.ShouldPrintSingleDocument);
                pdfs.Add(pdfDp);
                doneFileCount++;
            }

            if (pdfGenerationSettings.ShouldPrintDp7)
            {
                MyLogger.LogInformation("Printing DP7");
                string pdfDp = await _pdfDocumentsCreator.CreateDpCanvasDocument(
                    "DP7", pdfGenerationSettings.ShouldPrintSingleDocument);
                pdfs.Add(pdfDp);
                doneFileCount++;
            }

            if (pdfGenerationSettings.ShouldPrintDp8)
            {
                MyLogger.LogInformation("Printing DP8");
                string pdfDp = await _pdfDocumentsCreator.CreateDpCanvasDocument(
                    "DP8", pdfGenerationSettings.ShouldPrintSingleDocument);
                pdfs.Add(pdfDp);
                doneFileCount++;
            }

            if (pdfGenerationSettings.ShouldPrintDescriptiveNotice)
            {
                MyLogger.LogInformation("Printing descriptive notice");
                string pdfDp = _pdfDocumentsCreator.CreateDescriptiveNoticeDocument(
                    pdfGenerationSettings.ShouldPrintSingleDocument);
                pdfs.Add(pdfDp);
                localProgressReporter.Report(new Tuple<string, double>("Descriptive notice", 1.0));
                doneFileCount++;
            }

            // The && short-circuits, so when no single document is wanted, Combine is never called
            // and false is returned. Blank paths are dropped before combining.
            return pdfGenerationSettings.ShouldPrintSingleDocument &&
                   _pdfDocumentsCreator.Combine(pdfs
                       .Where(pdf => !string.IsNullOrWhiteSpace(pdf))
                       .ToList());
        });
    }

    /// <summary>
    /// Runs the handler within Report, on the reporting thread.
    /// </summary>
    private sealed class SynchronousProgress<T>(Action<T> handler) : IProgress<T>
    {
        public void Report(T value) => handler(value);
    }
}
