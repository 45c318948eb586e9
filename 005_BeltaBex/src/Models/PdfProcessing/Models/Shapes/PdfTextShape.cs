/*
 * A piece of text to place in a PDF at X, Y with size, colour, alignment, bold and underline
 * settings, built through one constructor that fills in defaults for the styling.
 */
using BeltaBex.Models.PdfProcessing.Models.Interface;
using iText.Layout.Properties;

namespace BeltaBex.Models.PdfProcessing.Models.Shapes;
public class PdfTextShape : IPdfPosition
{
    public float X { get; set; }
    public float Y { get; set; }
    public string Text { get; set; }
    public int FontSize { get; set; }
    /// <summary>
    /// A System.Drawing colour, while alignment uses the TextAlignment type from iText.
    /// </summary>
    public System.Drawing.Color FontColor { get; set; }
    public TextAlignment TextAlignment { get; set; }
    public bool IsBold { get; set; }
    public bool IsUnderline { get; set; }

    /// <summary>
    /// A null colour falls back to black; alignment defaults to centred with no bold or underline.
    /// </summary>
    public PdfTextShape(float x, float y, string text, int fontSize, System.Drawing.Color? color = null, TextAlignment alignment = TextAlignment.CENTER, bool bold = false, bool underline = false)
    {
        X = x;
        Y = y;
        Text = text;
        FontSize = fontSize;
        FontColor = color ?? System.Drawing.Color.Black;
        TextAlignment = alignment;
        IsBold = bold;
        IsUnderline = underline;
    }
}
