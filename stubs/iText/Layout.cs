// Part of the iText stand-in (see Kernel.cs): iText.Layout and iText.IO.Image. A Document lays block elements out from
// the top of the page down between 36 pt margins (a new page when one is full), shows a paragraph at
// a given point, and places images at fixed positions. Paragraphs wrap their words within their
// width; text given no font uses a Helvetica-like sans serif, 12 pt, black. Drawing goes through
// PDFsharp's XGraphics.

using System.Text.RegularExpressions;
using iText.Kernel.Colors;
using iText.Kernel.Font;
using iText.Kernel.Geom;
using iText.Kernel.Pdf;
using iText.Layout.Borders;
using iText.Layout.Element;
using iText.Layout.Layout;
using iText.Layout.Properties;
using iText.Layout.Renderer;
using PdfSharp.Drawing;

namespace iText.Layout
{
    public class Document
    {
        private const float Margin = 36;
        private readonly PdfDocument _pdf;
        private int _pageNumber;
        private float _top;

        public Document(PdfDocument pdfDocument)
        {
            _pdf = pdfDocument;
        }

        /// <summary>
        /// This returns a fresh renderer with no element, whose Layout hands back the whole area it
        /// is given. In iText, this returns the document's own root renderer instead.
        /// </summary>
        public IRenderer GetRenderer() => new ElementRenderer(null);

        /// <summary>The page size less the four margins.</summary>
        public Rectangle GetPageEffectiveArea(PageSize pageSize)
            => new(Margin, Margin, pageSize.GetWidth() - 2 * Margin, pageSize.GetHeight() - 2 * Margin);

        public float GetBottomMargin() => Margin;

        /// <summary>
        /// Places an image at its fixed position on the current page (the first page of a template), or
        /// lays a block out below the previous ones.
        /// </summary>
        public Document Add(IBlockElement element)
        {
            var page = CurrentPage();
            if (element is Image image)
            {
                image.Draw(page);
                return this;
            }

            var block = (IBlock)element;
            var width = (float)page.Page.Width.Point - 2 * Margin;
            var (_, height) = block.Measure(width - block.MarginRight);
            // A block that does not fit is moved whole to a new page. A block on a still-empty
            // page, or one taller than a page, is drawn where it stands and runs past the bottom
            // margin. iText instead splits paragraphs and tables across pages.
            if (_top - height < Margin && _top < (float)page.Height - Margin)
            {
                page = NextPage();
            }

            block.Draw(page, Margin, _top, width - block.MarginRight);
            _top -= height;
            return this;
        }

        /// <summary>
        /// Shows the paragraph on the given page, the top of its box at y and, by textAlign, its left
        /// edge or its centre at x (the lines aligned the same way). Only an angle of 0 is drawn.
        /// </summary>
        public Document ShowTextAligned(Paragraph p, float x, float y, int pageNumber, TextAlignment textAlign,
            VerticalAlignment vertAlign, float radAngle)
        {
            // Neither vertAlign nor radAngle is read here, so the paragraph is always drawn
            // unrotated with its top at y, whereas iText rotates the text by the given angle.
            var page = _pdf.GetPage(pageNumber);
            var (width, _) = p.NaturalSize(float.MaxValue);
            var left = textAlign == TextAlignment.CENTER ? x - width / 2 : x;
            p.Draw(page, left, y, width, textAlign);
            return this;
        }

        /// <summary>Closes the document and with it the PdfDocument (which saves it).</summary>
        public void Close() => _pdf.Close();

        private PdfPage CurrentPage()
        {
            if (_pageNumber == 0)
            {
                if (_pdf.GetNumberOfPages() == 0) _pdf.AddNewPage();
                _pageNumber = 1;
                _top = (float)_pdf.GetPage(1).Height - Margin;
            }

            return _pdf.GetPage(_pageNumber);
        }

        private PdfPage NextPage()
        {
            if (_pageNumber == _pdf.GetNumberOfPages()) _pdf.AddNewPage();
            _pageNumber++;
            var page = _pdf.GetPage(_pageNumber);
            _top = (float)page.Height - Margin;
            return page;
        }
    }
}

namespace iText.Layout.Properties
{
    public enum TextAlignment
    {
        LEFT,
        CENTER
    }

    public enum VerticalAlignment
    {
        TOP
    }

    public enum HorizontalAlignment
    {
        CENTER
    }
}

namespace iText.Layout.Borders
{
    public abstract class Border
    {
        /// <summary>No border at all.</summary>
        public static readonly Border? NO_BORDER = null;

        internal abstract void DrawLine(PdfPage page, float x1, float y1, float x2, float y2);
    }

    public class SolidBorder : Border
    {
        private readonly Color _color;
        private readonly float _width;

        public SolidBorder(Color color, float width)
        {
            _color = color;
            _width = width;
        }

        internal override void DrawLine(PdfPage page, float x1, float y1, float x2, float y2)
        {
            var height = page.Height;
            page.Draw(gfx => gfx.DrawLine(new XPen(_color.ToXColor(), _width), x1, height - y1, x2, height - y2));
        }
    }
}

namespace iText.Layout.Layout
{
    /// <summary>A page number and a rectangle on it.</summary>
    public class LayoutArea
    {
        private readonly Rectangle _bBox;

        public LayoutArea(int pageNumber, Rectangle bBox)
        {
            PageNumber = pageNumber;
            _bBox = bBox;
        }

        internal int PageNumber { get; }

        public Rectangle GetBBox() => _bBox;
    }

    public class LayoutContext
    {
        internal LayoutArea Area { get; }

        public LayoutContext(LayoutArea area)
        {
            Area = area;
        }
    }

    public class LayoutResult
    {
        private readonly LayoutArea _occupiedArea;

        internal LayoutResult(LayoutArea occupiedArea)
        {
            _occupiedArea = occupiedArea;
        }

        public LayoutArea GetOccupiedArea() => _occupiedArea;
    }
}

namespace iText.Layout.Renderer
{
    public interface IRenderer
    {
        IRenderer SetParent(IRenderer parent);
        LayoutResult Layout(LayoutContext layoutContext);
    }

    /// <summary>
    /// Measures an element in a layout area: the occupied area starts at the area's top left and is
    /// as wide as the element's own width (its set width, else its widest line) and as high as its
    /// content, within the area.
    /// </summary>
    internal class ElementRenderer : IRenderer
    {
        private readonly IBlock? _element;

        internal ElementRenderer(IBlock? element)
        {
            _element = element;
        }

        /// <summary>
        /// The parent is ignored and never stored, unlike iText, where the renderer keeps it as its
        /// parent.
        /// </summary>
        public IRenderer SetParent(IRenderer parent) => this;

        public LayoutResult Layout(LayoutContext layoutContext)
        {
            var area = layoutContext.Area.GetBBox();
            var (width, height) = _element?.NaturalSize(area.GetWidth()) ?? (area.GetWidth(), area.GetHeight());
            width = Math.Min(width, area.GetWidth());
            height = Math.Min(height, area.GetHeight());
            return new LayoutResult(new LayoutArea(layoutContext.Area.PageNumber,
                new Rectangle(area.GetLeft(), area.GetTop() - height, width, height)));
        }
    }
}

namespace iText.Layout.Element
{
    public interface ILeafElement
    {
    }

    public interface IBlockElement
    {
    }

    /// <summary>What the Document needs of a block to lay it out.</summary>
    internal interface IBlock
    {
        float MarginRight { get; }

        /// <summary>Width and height of the block's box when laid out in the available width.</summary>
        (float Width, float Height) Measure(float availableWidth);

        /// <summary>Its own width (set, else that of its content) and height.</summary>
        (float Width, float Height) NaturalSize(float availableWidth);

        void Draw(PdfPage page, float left, float top, float availableWidth);
    }

    /// <summary>Text style shared by text runs and blocks; unset values come from the enclosing element.</summary>
    public abstract class ElementPropertyContainer<T> where T : ElementPropertyContainer<T>
    {
        internal PdfFont? Font;
        internal Color? FontColor;
        internal float? FontSize;
        internal bool Bold;
        internal (float Thickness, float Y)? Underline;

        public T SetFont(PdfFont font)
        {
            Font = font;
            return (T)this;
        }

        public T SetFontColor(Color fontColor)
        {
            FontColor = fontColor;
            return (T)this;
        }

        public T SetFontSize(float fontSize)
        {
            FontSize = fontSize;
            return (T)this;
        }

        /// <summary>Draws the glyphs bolder than the font draws them.</summary>
        public T SimulateBold()
        {
            Bold = true;
            return (T)this;
        }

        /// <summary>Underlines the text with a line of the given thickness, yPosition above the baseline.</summary>
        public T SetUnderline(float thickness, float yPosition)
        {
            Underline = (thickness, yPosition);
            return (T)this;
        }
    }

    public abstract class BlockElement<T> : ElementPropertyContainer<T>, IBlockElement, IBlock where T : BlockElement<T>
    {
        internal float? Width;
        internal float? Height;
        internal Color? Background;
        internal HorizontalAlignment? HorizontalAlignment;
        internal TextAlignment? TextAlignment;
        internal Border? Border;
        internal Border? BorderBottom;
        internal float Padding;
        public float MarginRight { get; private set; }

        public T SetWidth(float width)
        {
            Width = width;
            return (T)this;
        }

        public T SetHeight(float height)
        {
            Height = height;
            return (T)this;
        }

        public T SetBackgroundColor(Color backgroundColor)
        {
            Background = backgroundColor;
            return (T)this;
        }

        /// <summary>Places a block narrower than the available width.</summary>
        public T SetHorizontalAlignment(HorizontalAlignment horizontalAlignment)
        {
            HorizontalAlignment = horizontalAlignment;
            return (T)this;
        }

        public T SetTextAlignment(TextAlignment textAlignment)
        {
            TextAlignment = textAlignment;
            return (T)this;
        }

        public T SetBorder(Border? border)
        {
            Border = border;
            return (T)this;
        }

        public T SetBorderBottom(Border? border)
        {
            BorderBottom = border;
            return (T)this;
        }

        public T SetPadding(float padding)
        {
            Padding = padding;
            return (T)this;
        }

        public T SetMarginRight(float value)
        {
            MarginRight = value;
            return (T)this;
        }

        public IRenderer CreateRendererSubTree() => new ElementRenderer(this);

        internal abstract (float Width, float Height) Measure(float availableWidth);

        internal virtual (float Width, float Height) NaturalSize(float availableWidth) => Measure(availableWidth);

        internal abstract void Draw(PdfPage page, float left, float top, float availableWidth);

        (float Width, float Height) IBlock.Measure(float availableWidth) => Measure(availableWidth);
        (float Width, float Height) IBlock.NaturalSize(float availableWidth) => NaturalSize(availableWidth);
        void IBlock.Draw(PdfPage page, float left, float top, float availableWidth) => Draw(page, left, top, availableWidth);

        /// <summary>Draws the background and the borders of the block's box.</summary>
        internal void DrawBox(PdfPage page, float left, float top, float width, float height)
        {
            if (Background != null)
            {
                var pageHeight = page.Height;
                page.Draw(gfx => gfx.DrawRectangle(new XSolidBrush(Background.ToXColor()), left, pageHeight - top, width, height));
            }

            Border?.DrawLine(page, left, top, left + width, top);
            Border?.DrawLine(page, left + width, top, left + width, top - height);
            Border?.DrawLine(page, left, top, left, top - height);
            (BorderBottom ?? Border)?.DrawLine(page, left, top - height, left + width, top - height);
        }
    }

    /// <summary>A run of text inside a paragraph.</summary>
    public class Text : ElementPropertyContainer<Text>, ILeafElement
    {
        internal string Value { get; }

        public Text(string text)
        {
            Value = text;
        }
    }

    public class Paragraph : BlockElement<Paragraph>
    {
        private const float DefaultFontSize = 12;
        private const float Leading = 1.2f;
        private readonly List<Text> _texts = new();

        public Paragraph()
        {
        }

        public Paragraph(string text)
        {
            _texts.Add(new Text(text));
        }

        public Paragraph AddAll(IEnumerable<ILeafElement> elements)
        {
            _texts.AddRange(elements.Cast<Text>());
            return this;
        }

        private List<TextLines.Line> Lines(float width)
            => TextLines.Layout(_texts.Select(t =>
            {
                var size = t.FontSize ?? FontSize ?? DefaultFontSize;
                var font = FontStore.Get((t.Font ?? Font)?.FamilyName, size, t.Bold || Bold);
                var color = (t.FontColor ?? FontColor)?.ToXColor() ?? XColors.Black;
                return new TextLines.Run(t.Value, font, size, color, t.Underline ?? Underline);
            }), width);

        private static float LinesHeight(List<TextLines.Line> lines) => lines.Sum(l => l.Size * Leading);

        internal override (float Width, float Height) Measure(float availableWidth)
        {
            var width = Width ?? availableWidth;
            var height = LinesHeight(Lines(width - 2 * Padding)) + 2 * Padding;
            return (width, Height ?? height);
        }

        internal override (float Width, float Height) NaturalSize(float availableWidth)
        {
            var lines = Lines((Width ?? availableWidth) - 2 * Padding);
            var width = Width ?? lines.Max(l => l.Width) + 2 * Padding;
            return (width, Height ?? LinesHeight(lines) + 2 * Padding);
        }

        internal override void Draw(PdfPage page, float left, float top, float availableWidth)
        {
            var width = Width ?? availableWidth;
            if (HorizontalAlignment == Properties.HorizontalAlignment.CENTER) left += (availableWidth - width) / 2;
            Draw(page, left, top, width, TextAlignment ?? Properties.TextAlignment.LEFT);
        }

        /// <summary>Draws the paragraph in a box of the given width, its lines aligned as given.</summary>
        internal void Draw(PdfPage page, float left, float top, float width, TextAlignment alignment)
        {
            var lines = Lines(width - 2 * Padding);
            DrawBox(page, left, top, width, Height ?? LinesHeight(lines) + 2 * Padding);
            // An XGraphics that draws nothing leaves an empty stream that PDFsharp writes badly.
            if (lines.All(l => l.Pieces.Count == 0)) return;
            var pageHeight = page.Height;
            var lineTop = top - Padding;
            page.Draw(gfx =>
            {
                foreach (var line in lines)
                {
                    var free = width - 2 * Padding - line.Width;
                    var x = left + Padding + (alignment == Properties.TextAlignment.CENTER ? free / 2 : 0);
                    var baseline = lineTop - line.Size * (Leading - 1) / 2 - line.Size * 0.8f;
                    foreach (var piece in line.Pieces)
                    {
                        gfx.DrawString(piece.Text, piece.Run.Font, new XSolidBrush(piece.Run.Color), x, pageHeight - baseline,
                            XStringFormats.BaseLineLeft);
                        if (piece.Run.Underline is var (thickness, y))
                            gfx.DrawLine(new XPen(piece.Run.Color, thickness), x, pageHeight - baseline - y,
                                x + (piece == line.Pieces[^1] ? piece.TrimmedWidth : piece.Width), pageHeight - baseline - y);
                        x += piece.Width;
                    }

                    lineTop -= line.Size * Leading;
                }
            });
        }
    }

    /// <summary>Breaks runs of styled text into lines that fit a width.</summary>
    internal static class TextLines
    {
        internal record Run(string Text, XFont Font, float Size, XColor Color, (float, float)? Underline);

        internal record Piece(string Text, Run Run, float Width, float TrimmedWidth);

        internal class Line
        {
            internal List<Piece> Pieces { get; } = new();
            internal float Size { get; set; }

            /// <summary>The width without the last piece's trailing spaces.</summary>
            internal float Width => Pieces.Count == 0
                ? 0
                : Pieces.Sum(p => p.Width) - Pieces[^1].Width + Pieces[^1].TrimmedWidth;
        }

        internal static List<Line> Layout(IEnumerable<Run> runs, float maxWidth)
        {
            var measure = XGraphics.CreateMeasureContext(new XSize(2000, 2000), XGraphicsUnit.Point, XPageDirection.Downwards);
            var lines = new List<Line>();
            var line = new Line();
            foreach (var run in runs)
            {
                var segments = run.Text.Replace("\r", "").Split('\n');
                for (var i = 0; i < segments.Length; i++)
                {
                    line.Size = Math.Max(line.Size, run.Size);
                    if (i > 0)
                    {
                        lines.Add(line);
                        line = new Line { Size = run.Size };
                    }

                    foreach (var word in Regex.Split(segments[i], "(?<= )").Where(w => w.Length > 0))
                    {
                        var width = (float)measure.MeasureString(word, run.Font).Width;
                        var trimmed = word.TrimEnd();
                        var trimmedWidth = trimmed.Length == word.Length ? width : (float)measure.MeasureString(trimmed, run.Font).Width;
                        if (line.Pieces.Count > 0 && line.Pieces.Sum(p => p.Width) + trimmedWidth > maxWidth)
                        {
                            lines.Add(line);
                            line = new Line { Size = run.Size };
                        }

                        line.Pieces.Add(new Piece(word, run, width, trimmedWidth));
                    }
                }
            }

            if (line.Pieces.Count > 0 || lines.Count == 0)
                lines.Add(line);
            return lines;
        }

        /// <summary>The lines of a text in one font.</summary>
        internal static List<string> Wrap(string text, XFont font, double maxWidth)
            => Layout([new Run(text, font, (float)font.Size, XColors.Black, null)], (float)maxWidth)
                .Select(l => string.Concat(l.Pieces.Select(p => p.Text)).TrimEnd()).ToList();
    }

    /// <summary>A table of one column: its cells are stacked; a bottom border is drawn under the last one.</summary>
    public class Table : BlockElement<Table>
    {
        private readonly List<Cell> _cells = new();

        /// <summary>
        /// Both arguments are ignored, and every cell is stacked in one column, unlike iText, which
        /// lays cells out across numColumns columns.
        /// </summary>
        public Table(int numColumns, bool largeTable)
        {
        }

        public Table AddCell(Cell cell)
        {
            _cells.Add(cell);
            return this;
        }

        internal override (float Width, float Height) Measure(float availableWidth)
        {
            var sizes = _cells.Select(c => c.Measure(availableWidth)).ToList();
            return (sizes.Select(s => s.Width).DefaultIfEmpty(0).Max(), sizes.Sum(s => s.Height));
        }

        internal override void Draw(PdfPage page, float left, float top, float availableWidth)
        {
            var (width, height) = Measure(availableWidth);
            var y = top;
            foreach (var cell in _cells)
            {
                cell.Draw(page, left, y, width);
                y -= cell.Measure(width).Height;
            }

            DrawBox(page, left, top, width, height);
        }
    }

    public class Cell : BlockElement<Cell>
    {
        private readonly List<IBlock> _content = new();

        public Cell()
        {
            Padding = 2;
        }

        public Cell Add(IBlockElement element)
        {
            _content.Add((IBlock)element);
            return this;
        }

        internal override (float Width, float Height) Measure(float availableWidth)
        {
            var sizes = _content.Select(c => c.Measure(availableWidth - 2 * Padding)).ToList();
            return (sizes.Select(s => s.Width).DefaultIfEmpty(0).Max() + 2 * Padding, sizes.Sum(s => s.Height) + 2 * Padding);
        }

        internal override void Draw(PdfPage page, float left, float top, float availableWidth)
        {
            var (width, height) = Measure(availableWidth);
            var y = top - Padding;
            foreach (var block in _content)
            {
                block.Draw(page, left + Padding, y, width - 2 * Padding);
                y -= block.Measure(width - 2 * Padding).Height;
            }

            DrawBox(page, left, top, width, height);
        }
    }

    /// <summary>An image drawn at a fixed position (its bottom-left corner) and size on the current page.</summary>
    public class Image : IBlockElement
    {
        private readonly IO.Image.ImageData _data;
        private float _x, _y;
        private float? _width, _height;

        public Image(IO.Image.ImageData data)
        {
            _data = data;
        }

        public Image SetFixedPosition(float left, float bottom)
        {
            _x = left;
            _y = bottom;
            return this;
        }

        /// <summary>Stretches the image to exactly this size.</summary>
        public Image ScaleAbsolute(float fitWidth, float fitHeight)
        {
            _width = fitWidth;
            _height = fitHeight;
            return this;
        }

        internal void Draw(PdfPage page)
        {
            using var image = XImage.FromFile(_data.Path);
            var width = _width ?? (float)image.PointWidth;
            var height = _height ?? (float)image.PointHeight;
            var pageHeight = page.Height;
            page.Draw(gfx => gfx.DrawImage(image, _x, pageHeight - _y - height, width, height));
        }
    }
}

namespace iText.IO.Image
{
    /// <summary>An image file (PNG, JPEG, BMP).</summary>
    public class ImageData
    {
        internal string Path { get; }

        internal ImageData(string path)
        {
            Path = path;
        }
    }

    public static class ImageDataFactory
    {
        public static ImageData Create(string filename) => new(filename);
    }
}
