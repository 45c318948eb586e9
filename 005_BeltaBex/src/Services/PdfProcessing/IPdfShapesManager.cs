/*
 * Supplies a PdfShapesDTO per document page: a synchronous first-page variant, asynchronous DP
 * variants keyed by view name, and one for an image list that also takes an image path. Progress
 * uses the same tuple reporter.
 */
using BeltaBex.Models.PdfProcessing.Models.DTO;
using System.Threading.Tasks;
using System;

namespace BeltaBex.Services.PdfProcessing
{
    public interface IPdfShapesManager
    {
        PdfShapesDTO GetPdfShapesForFirstPage();
        Task<PdfShapesDTO> GetPdfShapesForDp1(string viewName);
        Task<PdfShapesDTO> GetPdfShapesForDp2(string viewName);
        Task<PdfShapesDTO> GetPdfShapesForDp36(string viewName);
        Task<PdfShapesDTO> GetPdfShapesForDp78(string viewName);
        Task<PdfShapesDTO> GetPdfShapesForImageList(string viewName, string imagePath);
        void SetProgressReporter(IProgress<Tuple<string, double>> progressReporter);
    }
}
