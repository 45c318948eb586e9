/*
 * Generates a PDF asynchronously from one settings object, returning a bool, with progress
 * reported as string-and-double tuples.
 */
using System;
using System.Threading.Tasks;
using BeltaBex.Models.PdfProcessing;

namespace BeltaBex.Services.PdfProcessing
{
    public interface IPdfGenerator
    {
        Task<bool> GeneratePdf(PdfGenerationSettings pdfGenerationSettings);
        void SetProgressReporter(IProgress<Tuple<string, double>> progressReporter);
    }
}
