/*
 * Builds individual PDF documents, each returning a string, and merges a sequence of them with
 * Combine, which reports success as a bool. Progress goes to a separately set reporter as
 * string-and-double tuples.
 */
using System.Collections.Generic;
using System;
using System.Threading.Tasks;

namespace BeltaBex.Services.PdfProcessing
{
    public interface IPdfDocumentsCreator
    {
        void SetProgressReporter(IProgress<Tuple<string, double>> progressReporter);
        string CreateFirstPageDocument(bool isTemporaryPdf = false);
        string CreateCerfaDocument(bool isTemporaryPdf = false);
        string CreateDescriptiveNoticeDocument(bool isTemporaryPdf = false);
        Task<string> CreateDpCanvasDocument(string dpNumber, bool isTemporaryPdf = false);
        bool Combine(IEnumerable<string> pdfs);
    }
}
