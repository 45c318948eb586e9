namespace BeltaBex.Services.PdfProcessing;

/// <summary>
/// File operations of the PDF export.
/// </summary>
public interface IFileManager
{
    /// <summary>
    /// Deletes the file, retrying once; true when the file no longer exists.
    /// </summary>
    Task<bool> DeleteFile(string filePath);
}
