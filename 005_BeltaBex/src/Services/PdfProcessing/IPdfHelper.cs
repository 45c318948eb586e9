using iText.Kernel.Pdf;
using iText.Layout;
using iText.Layout.Element;
using BeltaBex.Models.PdfProcessing.Models.DTO;

namespace BeltaBex.Services.PdfProcessing;

/// <summary>
/// Builds the styled paragraphs, texts and form fields of the generated PDFs and draws shapes on
/// their pages.
/// </summary>
public interface IPdfHelper
{
    Paragraph LineBreak { get; }
    float GetParagraphHeight(Document doc, Paragraph paragraph);
    float GetParagraphWidth(Document doc, Paragraph paragraph);
    Paragraph CreateDescription(string text);
    Paragraph CreateFieldLabel(string text, float width = 0);
    Paragraph CreateTitle(string text);
    Text CreateText(string text, bool isBold = false, iText.Kernel.Colors.DeviceRgb? color = null, int fontSize = 10);
    Table CreateFormField(string fieldId, float height = 60, float width = 150);
    void DrawLine(PdfPage page, float x1, float y1, float x2, float y2);
    void AddPdfShapesToDoc(PdfShapesDTO shapes, Document doc);
}
