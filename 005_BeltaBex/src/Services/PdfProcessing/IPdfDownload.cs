namespace BeltaBex.Services.PdfProcessing;

/// <summary>
/// Downloads the PDF templates into the temp folder.
/// </summary>
public interface IPdfDownload
{
    /// <summary>
    /// Downloads the named template and returns its local path.
    /// </summary>
    Task<string> GetPdfTemplate(string template);
}
