// Stand-in for iText 8's kernel (iText.Kernel.*), which no registry here serves: only the types and
// members CylaRix's PDF code calls (BeltaBex Services/PdfProcessing), written from those callers.
// Documents are read, written and drawn on through PDFsharp. Coordinates are PDF points with the
// origin at the bottom-left of the page, as the callers count them.

using PdfSharp.Drawing;
using Sharp = PdfSharp.Pdf;
using SharpIO = PdfSharp.Pdf.IO;

namespace iText.Kernel.Pdf
{
    /// <summary>The file a new or stamped document is saved to when it is closed.</summary>
    public class PdfWriter : IDisposable
    {
        internal string Path { get; }

        public PdfWriter(string path)
        {
            Path = path;
        }

        public void Dispose()
        {
        }
    }

    /// <summary>The file an existing document is read from.</summary>
    public class PdfReader : IDisposable
    {
        internal string Path { get; }

        public PdfReader(string path)
        {
            Path = path;
        }

        public void Dispose()
        {
        }
    }

    /// <summary>Lets a page copy bring along what hangs off the page (e.g. form fields).</summary>
    public interface IPdfPageExtraCopier
    {
        void Copy(PdfPage fromPage, PdfPage toPage);
    }

    /// <summary>One page of a <see cref="PdfDocument"/>.</summary>
    public class PdfPage
    {
        internal PdfDocument Document { get; }
        internal Sharp.PdfPage Page { get; }

        internal PdfPage(PdfDocument document, Sharp.PdfPage page)
        {
            Document = document;
            Page = page;
        }

        internal double Height => Page.Height.Point;

        /// <summary>Draws on the page through an XGraphics (its Y axis counts from the top: callers turn theirs).</summary>
        internal void Draw(Action<XGraphics> draw)
        {
            using var gfx = XGraphics.FromPdfPage(Page, XGraphicsPdfPageOptions.Append);
            draw(gfx);
        }
    }

    /// <summary>
    /// A PDF document: new (writer), read only (reader, pages can be copied out of it) or stamped
    /// (reader and writer: the template's pages are changed and saved to the writer's path).
    /// </summary>
    public class PdfDocument : IDisposable
    {
        internal Sharp.PdfDocument Doc { get; }
        private readonly PdfWriter? _writer;
        private bool _closed;

        public PdfDocument(PdfWriter writer)
        {
            _writer = writer;
            Doc = new Sharp.PdfDocument();
        }

        public PdfDocument(PdfReader reader)
        {
            Doc = SharpIO.PdfReader.Open(reader.Path, SharpIO.PdfDocumentOpenMode.Import);
        }

        public PdfDocument(PdfReader reader, PdfWriter writer)
        {
            _writer = writer;
            Doc = SharpIO.PdfReader.Open(reader.Path, SharpIO.PdfDocumentOpenMode.Modify);
        }

        public int GetNumberOfPages() => Doc.PageCount;

        public Geom.PageSize GetDefaultPageSize() => Geom.PageSize.A4;

        internal PdfPage GetPage(int pageNumber) => new(this, Doc.Pages[pageNumber - 1]);

        public PdfPage GetLastPage() => GetPage(Doc.PageCount);

        /// <summary>Appends a page of the default size.</summary>
        internal PdfPage AddNewPage()
        {
            var page = Doc.AddPage();
            page.Width = XUnit.FromPoint(GetDefaultPageSize().GetWidth());
            page.Height = XUnit.FromPoint(GetDefaultPageSize().GetHeight());
            return new PdfPage(this, page);
        }

        /// <summary>Copies pages pageFrom to pageTo (1-based, inclusive) to the end of toDocument.</summary>
        public void CopyPagesTo(int pageFrom, int pageTo, PdfDocument toDocument, IPdfPageExtraCopier copier)
        {
            for (var i = pageFrom; i <= pageTo; i++)
            {
                var copy = toDocument.Doc.AddPage(Doc.Pages[i - 1]);
                copier?.Copy(GetPage(i), new PdfPage(toDocument, copy));
            }
        }

        /// <summary>Saves to the writer's path (if any) and releases the document; closing twice does nothing.</summary>
        public void Close()
        {
            if (_closed) return;
            _closed = true;
            if (_writer != null)
                Doc.Save(_writer.Path);
            Doc.Dispose();
        }

        public void Dispose() => Close();
    }
}

namespace iText.Kernel.Pdf.Canvas
{
    /// <summary>Draws paths straight onto a page's content.</summary>
    public class PdfCanvas
    {
        private readonly PdfPage _page;
        private readonly List<XPoint> _path = new();
        private XColor _strokeColor = XColors.Black;

        public PdfCanvas(PdfPage page)
        {
            _page = page;
        }

        public PdfCanvas SetStrokeColor(Colors.Color color)
        {
            _strokeColor = color.ToXColor();
            return this;
        }

        public PdfCanvas MoveTo(double x, double y)
        {
            _path.Clear();
            _path.Add(new XPoint(x, y));
            return this;
        }

        public PdfCanvas LineTo(double x, double y)
        {
            _path.Add(new XPoint(x, y));
            return this;
        }

        /// <summary>Strokes the path and the segment back to its start.</summary>
        public PdfCanvas ClosePathStroke()
        {
            var height = _page.Height;
            var points = _path.Select(p => new XPoint(p.X, height - p.Y)).ToArray();
            if (points.Length > 1)
                _page.Draw(gfx => gfx.DrawPolygon(new XPen(_strokeColor, 1), points));
            _path.Clear();
            return this;
        }
    }
}

namespace iText.Kernel.Geom
{
    /// <summary>A rectangle in points: left, bottom, width, height.</summary>
    public class Rectangle
    {
        protected float X, Y, Width, Height;

        public Rectangle(float width, float height) : this(0, 0, width, height)
        {
        }

        public Rectangle(float x, float y, float width, float height)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }

        public float GetWidth() => Width;
        public float GetHeight() => Height;
        public float GetLeft() => X;
        public float GetRight() => X + Width;
        internal float GetTop() => Y + Height;
    }

    public class PageSize : Rectangle
    {
        /// <summary>A4 portrait, 595 x 842 points.</summary>
        public static readonly PageSize A4 = new(595, 842);

        public PageSize(float width, float height) : base(width, height)
        {
        }
    }
}

namespace iText.Kernel.Colors
{
    public abstract class Color
    {
        internal abstract XColor ToXColor();
    }

    public class DeviceRgb : Color
    {
        private readonly int _r, _g, _b;

        public DeviceRgb(int r, int g, int b)
        {
            _r = r;
            _g = g;
            _b = b;
        }

        internal override XColor ToXColor() => XColor.FromArgb(_r, _g, _b);
    }

    public static class ColorConstants
    {
        public static readonly Color WHITE = new DeviceRgb(255, 255, 255);
    }
}

namespace iText.Kernel.Font
{
    /// <summary>A font program given as bytes (TrueType/OpenType), known to PDFsharp under its own family name.</summary>
    public class PdfFont
    {
        internal string FamilyName { get; }

        internal PdfFont(string familyName)
        {
            FamilyName = familyName;
        }
    }

    public static class PdfFontFactory
    {
        public enum EmbeddingStrategy
        {
            PREFER_EMBEDDED,
            PREFER_NOT_EMBEDDED
        }

        /// <summary>
        /// PDFsharp always embeds the glyphs it uses, whatever the strategy, so the text shows the same
        /// everywhere.
        /// </summary>
        public static PdfFont CreateFont(byte[] fontProgram, EmbeddingStrategy embeddingStrategy)
            => new(FontStore.Register(fontProgram));
    }
}
