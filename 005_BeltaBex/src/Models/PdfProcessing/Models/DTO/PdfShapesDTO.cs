/*
 * Groups the text and image shapes to draw, each list starting empty.
 */
using BeltaBex.Models.PdfProcessing.Models.Shapes;

namespace BeltaBex.Models.PdfProcessing.Models.DTO;
public class PdfShapesDTO
{
    public List<PdfTextShape> TextShapes { get; set; } = new List<PdfTextShape>();
    public List<PdfImageShape> ImageShapes { get; set; } = new List<PdfImageShape>();
}
