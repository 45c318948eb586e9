/*
 * An image placed at X, Y with a width and height, read from ImagePath. The constructor takes all
 * five values, and the position is exposed through IPdfPosition.
 */
using BeltaBex.Models.PdfProcessing.Models.Interface;

namespace BeltaBex.Models.PdfProcessing.Models.Shapes;
public class PdfImageShape : IPdfPosition
{
    public float X { get; set; }
    public float Y { get; set; }
    public float Width { get; set; }
    public float Height { get; set; }

    public string ImagePath { get; set; } = null!;

    public PdfImageShape(float x, float y, float width, float height, string imagePath)
    {
        X = x;
        Y = y;
        Width = width;
        Height = height;
        ImagePath = imagePath;
    }
}
