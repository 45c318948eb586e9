namespace BeltaBex.Models.PdfProcessing.Models.Interface;

/// <summary>
/// A shape placed on a PDF page: X and Y in points from the page's bottom-left corner.
/// </summary>
public interface IPdfPosition
{
    float X { get; set; }
    float Y { get; set; }
}
