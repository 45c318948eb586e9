/*
 * Builds styled iText layout elements (titles, descriptions, labels, text runs and interactive
 * text-area fields) from two font files read as Avalonia assets, measures paragraphs against the
 * document's page area, strokes lines on a page, and places text and image shapes at absolute
 * positions. The font bytes are read once per PdfHelper instance, while every element method
 * creates a fresh embedded PdfFont from those bytes. The colors and margin are static, so they are
 * shared by all instances. The measuring methods need a Document, because they borrow its renderer
 * and page margins.
 */
using Avalonia.Platform;
using iText.Forms.Form.Element;
using iText.IO.Image;
using iText.Kernel.Colors;
using iText.Kernel.Font;
using iText.Kernel.Geom;
using iText.Kernel.Pdf;
using iText.Kernel.Pdf.Canvas;
using iText.Layout;
using iText.Layout.Borders;
using iText.Layout.Element;
using iText.Layout.Layout;
using iText.Layout.Properties;
using iText.Layout.Renderer;
using Microsoft.IdentityModel.Tokens;
using BeltaBex.Models.PdfProcessing.Models.DTO;
using BeltaBex.Models.PdfProcessing.Models.Shapes;
using System;
using System.IO;

namespace BeltaBex.Services.PdfProcessing
{
    public class PdfHelper : IPdfHelper
    {
        /// <summary>
        /// Read in field initializers, so any failure in ReadFontData surfaces when a PdfHelper is
        /// constructed, before any method can run.
        /// </summary>
        private byte[] FontBoldData { get; set; } = ReadFontData("avares://CylaRix/Assets/Fonts/Marianne-Bold.otf");
        private byte[] FontRegularData { get; set; } = ReadFontData("avares://CylaRix/Assets/Fonts/Marianne-Regular.otf");
        /// <summary>
        /// Static with setters: a change here affects every PdfHelper instance, not just one.
        /// </summary>
        static iText.Kernel.Colors.DeviceRgb FooterBorderColor { get; set; } = new iText.Kernel.Colors.DeviceRgb(61, 86, 163);
        static iText.Kernel.Colors.DeviceRgb FormFieldBorderColor { get; set; } = new iText.Kernel.Colors.DeviceRgb(168, 170, 209);
        static iText.Kernel.Colors.DeviceRgb DefaultFontColor { get; set; } = new iText.Kernel.Colors.DeviceRgb(61, 86, 163);
        /// <summary>
        /// Added to a label's requested width and used as the right margin of form-field tables.
        /// </summary>
        static int Margin { get; set; } = 20;
        /// <summary>
        /// The same Paragraph object is returned on every access for the life of this helper.
        /// </summary>
        public iText.Layout.Element.Paragraph LineBreak { get; } = new iText.Layout.Element.Paragraph(Environment.NewLine);

        public float GetParagraphHeight(iText.Layout.Document doc, iText.Layout.Element.Paragraph paragraph)
        {
            // The paragraph is laid out against a detached area on page 1, the A4 page less its
            // margins, so the height reflects wrapping at the document's column width; text taller
            // than that area is cut off in the measure.
            return paragraph.CreateRendererSubTree()
                                            .SetParent(doc.GetRenderer())
                                            .Layout(new LayoutContext(new LayoutArea(1, doc.GetPageEffectiveArea(PageSize.A4))))
                                            .GetOccupiedArea()
                                            .GetBBox()
                                            .GetHeight();
        }

        /// <summary>
        /// The paragraph's own width, measured in the same detached area as its height.
        /// </summary>
        public float GetParagraphWidth(iText.Layout.Document doc, iText.Layout.Element.Paragraph paragraph)
        {
            // Here the width is read from the occupied box instead of the height.
            return paragraph.CreateRendererSubTree()
                                            .SetParent(doc.GetRenderer())
                                            .Layout(new LayoutContext(new LayoutArea(1, doc.GetPageEffectiveArea(PageSize.A4))))
                                            .GetOccupiedArea()
                                            .GetBBox()
                                            .GetWidth();
        }

        public iText.Layout.Element.Paragraph CreateDescription(string text)
        {
            // Bold 10-point text in DefaultFontColor.
            return new iText.Layout.Element.Paragraph(text)
                    .SetFont(PdfFontFactory.CreateFont(FontBoldData, PdfFontFactory.EmbeddingStrategy.PREFER_EMBEDDED))
                    .SetFontColor(DefaultFontColor)
                    .SetFontSize(10);
        }

        /// <summary>
        /// Regular 10-point paragraph, centered as a block within its container.
        /// </summary>
        public iText.Layout.Element.Paragraph CreateFieldLabel(string text, float width = 0)
        {
            var result = new iText.Layout.Element.Paragraph(text)
                .SetFont(PdfFontFactory.CreateFont(FontRegularData, PdfFontFactory.EmbeddingStrategy.PREFER_EMBEDDED))
                .SetFontSize(10)
                .SetHorizontalAlignment(HorizontalAlignment.CENTER);
            // Only a positive width fixes the size; for example, width 100 gives 100 + 20 = 120,
            // while 0 or a negative value leaves the paragraph sized by layout.
            if (width > 0) result.SetWidth(width + Margin); // Ajustez ici la largeur selon vos besoins
            return result;
        }

        public iText.Layout.Element.Paragraph CreateTitle(string text)
        {
            // The background uses the same RGB values as DefaultFontColor, with white bold
            // 14-point centered text on top.
            return new iText.Layout.Element.Paragraph(text)
                .SetBackgroundColor(new iText.Kernel.Colors.DeviceRgb(61, 86, 163))
                .SetFont(PdfFontFactory.CreateFont(FontBoldData, PdfFontFactory.EmbeddingStrategy.PREFER_EMBEDDED))
                .SetFontColor(iText.Kernel.Colors.ColorConstants.WHITE)
                .SetFontSize(14)
                .SetTextAlignment(iText.Layout.Properties.TextAlignment.CENTER);
        }

        /// <summary>
        /// Returns a Text run rather than a Paragraph, so several runs with different weights or
        /// colors can be combined in one paragraph; a null color falls back to DefaultFontColor.
        /// </summary>
        public iText.Layout.Element.Text CreateText(string text, bool isBold = false, iText.Kernel.Colors.DeviceRgb? color = null, int fontSize = 10)
        {
            return new iText.Layout.Element.Text(text)
                .SetFont(PdfFontFactory.CreateFont(isBold ? FontBoldData : FontRegularData, PdfFontFactory.EmbeddingStrategy.PREFER_EMBEDDED))
                .SetFontColor(color ?? DefaultFontColor)
                .SetFontSize(fontSize);
        }

        public iText.Layout.Element.Table CreateFormField(string fieldId, float height = 60, float width = 150)
        {
            // Interactive, so the TextArea becomes a fillable field named fieldId in the output;
            // height and width default to 60 by 150.
            var field = new TextArea(fieldId)
                    .SetFont(PdfFontFactory.CreateFont(FontRegularData, PdfFontFactory.EmbeddingStrategy.PREFER_EMBEDDED))
                    .SetFontSize(10)
                    .SetHeight(height)
                    .SetInteractive(true)
                    .SetWidth(width);

            // A one-column table wraps the field so that a single bottom border draws an underline
            // beneath it.
            var card = new Table(1, false);
            var c = new Cell();
            // The cell border and padding are removed, so only the table's bottom border shows and
            // the field sits flush inside it.
            c.Add(field).SetBorder(Border.NO_BORDER).SetPadding(0);
            // AddCell returns the table itself, so the bottom border and right margin apply to the
            // table, not to the cell.
            card.AddCell(c).SetBorderBottom(new SolidBorder(FormFieldBorderColor, 1)).SetMarginRight(Margin);
            return card;
        }

        public void DrawLine(PdfPage page, float x1, float y1, float x2, float y2)
        {
            // Each call opens a new canvas on the page and draws in page coordinates with the
            // canvas's default line width.
            var canvas = new PdfCanvas(page);
            canvas.SetStrokeColor(FooterBorderColor);
            canvas.MoveTo(x1, y1);
            canvas.LineTo(x2, y2);
            canvas.ClosePathStroke();
        }

        /// <summary>
        /// Reads the font data.
        /// </summary>
        /// <param name="fontResource">The font resource.</param>
        /// <returns>BYTE[]</returns>
        private static byte[] ReadFontData(string fontResource)
        {
            using Stream ressource = AssetLoader.Open(new Uri(fontResource));
            // The buffer is sized from the stream's Length and filled by a single Read call.
            byte[] buffer = new byte[ressource.Length];
            ressource.Read(buffer);
            return buffer;
        }

        /// <summary>
        /// Adds a list of shapes to the first page of the given document.
        /// </summary>
        /// <param name="shapes">PdfShapesDTO instance containing information about the image and text shapes</param>
        /// <param name="doc">Target Document object</param>
        public void AddPdfShapesToDoc(PdfShapesDTO shapes, Document doc)
        {
            // All text shapes are placed before any image shapes.
            foreach (var shape in shapes.TextShapes)
            {
                // Text shapes use the document's default font instead of the embedded fonts, so
                // bold is simulated rather than drawn with a bold face.
                Paragraph paragraph = new Paragraph(shape.Text)
                .SetFontSize(shape.FontSize);

                if (shape.IsBold)
                {
                    paragraph.SimulateBold();
                }

                if (shape.IsUnderline)
                {
                    int thickness = 2;
                    int yOffset = -4;
                    // Line thickness 2 at a vertical offset of -4 from the baseline.
                    paragraph.SetUnderline(thickness, yOffset);
                }

                paragraph.SetFontColor(new DeviceRgb(shape.FontColor.R, shape.FontColor.G, shape.FontColor.B));
                float pageSaveWidth = 510;
                // Every text shape wraps at this fixed width, whatever its X position.
                paragraph.SetWidth(pageSaveWidth);

                // Draws on page 1 at absolute (X, Y). With VerticalAlignment.TOP, Y marks the
                // paragraph's top edge, and the last argument sets no rotation.
                doc.ShowTextAligned(
                    paragraph,
                    shape.X,
                    shape.Y,
                    1,
                    shape.TextAlignment,
                    VerticalAlignment.TOP,
                    0
                );
            }

            foreach (var shape in shapes.ImageShapes)
            {
                // Shapes with an empty or null path, or a path to a file that does not exist, are
                // skipped without error.
                if (!shape.ImagePath.IsNullOrEmpty() && File.Exists(shape.ImagePath))
                {
                    var img = new iText.Layout.Element.Image(ImageDataFactory.Create(shape.ImagePath));
                    // The fixed position sets the image's lower-left corner, and ScaleAbsolute
                    // stretches it to exactly Width by Height, ignoring its aspect ratio.
                    img.SetFixedPosition(shape.X, shape.Y).ScaleAbsolute(shape.Width, shape.Height);
                    doc.Add(img);
                }
            }
        }
    }

    
}
