namespace BeltaBex.Services.PdfProcessing;

/// <summary>
/// Builds the name/value pairs of the PDF form fields from the current project and the user settings.
/// </summary>
public interface IPdfFieldsCreator
{
    List<KeyValuePair<string, string>> GetDeclarantData();
    List<KeyValuePair<string, string>> GetDescriptiveNoticeData();
    List<KeyValuePair<string, string>> GetFirstPageData();
}
