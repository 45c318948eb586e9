// Part of the iText stand-in (see Kernel.cs): iText.Forms. The document's AcroForm (interactive form
// fields), filling a field, the page copier that keeps copied fields interactive, and the TextArea
// element that lays out a multi-line text field. Fields are plain PDF dictionaries handled through
// PDFsharp; a filled text field gets its own appearance drawn in Helvetica.

using System.Text;
using iText.Kernel.Pdf;
using PdfSharp.Pdf;
using PdfSharp.Pdf.Advanced;
using PdfDocument = iText.Kernel.Pdf.PdfDocument;
using PdfPage = iText.Kernel.Pdf.PdfPage;
using SharpDocument = PdfSharp.Pdf.PdfDocument;

namespace iText.Forms
{
    using Fields;

    /// <summary>The AcroForm of a document: its tree of form fields.</summary>
    public class PdfAcroForm
    {
        private readonly PdfDictionary _acroForm;

        private PdfAcroForm(PdfDictionary acroForm)
        {
            _acroForm = acroForm;
        }

        /// <summary>The document's AcroForm; when it has none, a new one if createIfNotExist, else null.</summary>
        public static PdfAcroForm? GetAcroForm(PdfDocument document, bool createIfNotExist)
        {
            var acroForm = FormDictionaries.GetAcroForm(document.Doc, createIfNotExist);
            return acroForm == null ? null : new PdfAcroForm(acroForm);
        }

        /// <summary>Every field of the form by its full name (names of the parents and its own, joined by dots).</summary>
        public IDictionary<string, PdfFormField> GetAllFormFields()
        {
            var result = new Dictionary<string, PdfFormField>();
            foreach (var field in FormDictionaries.Dictionaries(_acroForm.Elements.GetArray("/Fields")))
                AddFields(field, null, result);
            return result;
        }

        private static void AddFields(PdfDictionary field, string? parentName, Dictionary<string, PdfFormField> result)
        {
            var name = field.Elements.GetString("/T");
            var fullName = parentName == null ? name : parentName + "." + name;
            result.TryAdd(fullName, new PdfFormField(field));
            foreach (var kid in FormDictionaries.Dictionaries(field.Elements.GetArray("/Kids")))
                if (kid.Elements.ContainsKey("/T"))
                    AddFields(kid, fullName, result);
        }
    }

    /// <summary>Copies a page's form fields with it: the copied widgets join the target's AcroForm.</summary>
    public class PdfPageFormCopier : IPdfPageExtraCopier
    {
        public void Copy(PdfPage fromPage, PdfPage toPage)
        {
            // The page copy already holds the widget annotations (with their parents); only the
            // target's form must list their top fields.
            var fields = FormDictionaries.GetAcroForm(toPage.Document.Doc, true)!.Elements.GetArray("/Fields")!;
            // The copied fields' default appearances name Helvetica as /Helv.
            FormDictionaries.Helvetica(toPage.Document.Doc);
            foreach (var widget in FormDictionaries.Dictionaries(toPage.Page.Elements.GetArray("/Annots")))
            {
                if (widget.Elements.GetName("/Subtype") != "/Widget") continue;
                var field = widget;
                while (field.Elements.GetDictionary("/Parent") is { } parent)
                    field = parent;
                if (!field.Elements.ContainsKey("/T")) continue;
                if (!fields.Elements.OfType<PdfReference>().Any(r => ReferenceEquals(r.Value, field)))
                    fields.Elements.Add(field.Reference!);
            }
        }
    }

    internal static class FormDictionaries
    {
        internal static IEnumerable<PdfDictionary> Dictionaries(PdfArray? array)
            => array?.Elements.Select(item => (item as PdfReference)?.Value ?? item).OfType<PdfDictionary>()
               ?? Enumerable.Empty<PdfDictionary>();

        internal static PdfDictionary? GetAcroForm(SharpDocument doc, bool create)
        {
            var acroForm = doc.Internals.Catalog.Elements.GetDictionary("/AcroForm");
            if (acroForm != null || !create) return acroForm;
            acroForm = new PdfDictionary(doc);
            acroForm.Elements["/Fields"] = new PdfArray(doc);
            doc.Internals.AddObject(acroForm);
            doc.Internals.Catalog.Elements["/AcroForm"] = acroForm.Reference!;
            return acroForm;
        }

        /// <summary>The document's Helvetica font dictionary (WinAnsi), made once and listed in the form's resources.</summary>
        internal static PdfDictionary Helvetica(SharpDocument doc)
        {
            var acroForm = GetAcroForm(doc, true)!;
            var resources = acroForm.Elements.GetDictionary("/DR");
            if (resources == null)
            {
                resources = new PdfDictionary(doc);
                acroForm.Elements["/DR"] = resources;
            }

            var fonts = resources.Elements.GetDictionary("/Font");
            if (fonts == null)
            {
                fonts = new PdfDictionary(doc);
                resources.Elements["/Font"] = fonts;
            }

            if (fonts.Elements.GetDictionary("/Helv") is { } helvetica) return helvetica;
            helvetica = new PdfDictionary(doc);
            helvetica.Elements["/Type"] = new PdfName("/Font");
            helvetica.Elements["/Subtype"] = new PdfName("/Type1");
            helvetica.Elements["/BaseFont"] = new PdfName("/Helvetica");
            helvetica.Elements["/Encoding"] = new PdfName("/WinAnsiEncoding");
            doc.Internals.AddObject(helvetica);
            fonts.Elements["/Helv"] = helvetica.Reference!;
            return helvetica;
        }
    }
}

namespace iText.Forms.Fields
{
    using iText.Forms;

    /// <summary>One form field of a document's AcroForm.</summary>
    public class PdfFormField
    {
        private readonly PdfDictionary _field;

        internal PdfFormField(PdfDictionary field)
        {
            _field = field;
        }

        /// <summary>
        /// Sets the field's value. A check box or radio button takes the name of the appearance state
        /// to show (its widgets not holding that state show "Off"); a text field shows the text.
        /// </summary>
        public PdfFormField SetValue(string value)
        {
            var widgets = new List<PdfDictionary>();
            if (_field.Elements.GetName("/Subtype") == "/Widget") widgets.Add(_field);
            widgets.AddRange(FormDictionaries.Dictionaries(_field.Elements.GetArray("/Kids"))
                .Where(kid => !kid.Elements.ContainsKey("/T")));

            if (Inherited("/FT") is PdfName { Value: "/Btn" })
            {
                var state = new PdfName("/" + value);
                _field.Elements["/V"] = state;
                foreach (var widget in widgets)
                {
                    var states = widget.Elements.GetDictionary("/AP")?.Elements.GetDictionary("/N");
                    widget.Elements["/AS"] = states?.Elements.ContainsKey(state.Value) == true ? state : new PdfName("/Off");
                }

                return this;
            }

            _field.Elements["/V"] = new PdfString(value, PdfStringEncoding.Unicode);
            var multiline = (((Inherited("/Ff") as PdfInteger)?.Value ?? 0) & 4096) != 0;
            foreach (var widget in widgets)
                TextAppearance.Set(_field.Owner, widget, value, multiline);
            return this;
        }

        private PdfItem? Inherited(string key)
        {
            for (var field = _field; field != null; field = field.Elements.GetDictionary("/Parent"))
                if (field.Elements[key] is { } item)
                    return item is PdfReference reference ? reference.Value : item;
            return null;
        }
    }

    /// <summary>Draws a text field's value into its widget's normal appearance.</summary>
    internal static class TextAppearance
    {
        private const double FontSize = 10;
        private const double Padding = 2;

        internal static void Set(PdfSharp.Pdf.PdfDocument doc, PdfDictionary widget, string value, bool multiline)
        {
            var rect = widget.Elements.GetRectangle("/Rect");
            double width = rect.Width, height = rect.Height;
            var size = Math.Min(FontSize, Math.Max(4, height - 2 * Padding));
            var font = FontStore.Get(null, size, false);
            var lines = multiline
                ? Layout.Element.TextLines.Wrap(value, font, width - 2 * Padding)
                : [value.Replace("\r", "").Replace('\n', ' ')];

            var content = new StringBuilder("/Tx BMC q BT /Helv ").Append(Num(size)).Append(" Tf 0 g ");
            var leading = size * 1.15;
            var top = multiline ? height - Padding - size : (height - size) / 2 + size * 0.22;
            content.Append(Num(Padding)).Append(' ').Append(Num(top)).Append(" Td ").Append(Num(leading)).Append(" TL ");
            foreach (var line in lines)
                content.Append('(').Append(Escape(line)).Append(") Tj T* ");
            content.Append("ET Q EMC");

            var appearance = new PdfDictionary(doc);
            appearance.Elements["/Type"] = new PdfName("/XObject");
            appearance.Elements["/Subtype"] = new PdfName("/Form");
            appearance.Elements["/BBox"] = new PdfArray(doc, new PdfReal(0), new PdfReal(0), new PdfReal(width), new PdfReal(height));
            var fonts = new PdfDictionary(doc);
            fonts.Elements["/Helv"] = FormDictionaries.Helvetica(doc).Reference!;
            var resources = new PdfDictionary(doc);
            resources.Elements["/Font"] = fonts;
            appearance.Elements["/Resources"] = resources;
            appearance.CreateStream(WinAnsi.GetBytes(content.ToString()));
            doc.Internals.AddObject(appearance);

            var states = new PdfDictionary(doc);
            states.Elements["/N"] = appearance.Reference!;
            widget.Elements["/AP"] = states;
        }

        private static readonly Encoding WinAnsi = GetWinAnsi();

        private static Encoding GetWinAnsi()
        {
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            return Encoding.GetEncoding(1252, EncoderFallback.ReplacementFallback, DecoderFallback.ReplacementFallback);
        }

        private static string Num(double value) => value.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture);

        private static string Escape(string text) => text.Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)");
    }
}

namespace iText.Forms.Form.Element
{
    using iText.Kernel.Font;
    using iText.Layout.Element;

    /// <summary>
    /// A multi-line text field named by its id, created in the document's AcroForm where it is laid
    /// out, at its set width and height. The field is always interactive.
    /// </summary>
    public class TextArea : BlockElement<TextArea>
    {
        internal string Id { get; }

        public TextArea(string id)
        {
            Id = id;
        }

        public TextArea SetInteractive(bool interactive) => this;

        internal override (float Width, float Height) Measure(float availableWidth)
            => (Math.Min(Width ?? availableWidth, availableWidth), Height ?? (FontSize ?? 12) * 1.2f);

        internal override void Draw(Kernel.Pdf.PdfPage page, float left, float top, float width)
        {
            var (w, h) = Measure(width);
            var doc = page.Document.Doc;
            var field = new PdfDictionary(doc);
            field.Elements["/Type"] = new PdfName("/Annot");
            field.Elements["/Subtype"] = new PdfName("/Widget");
            field.Elements["/FT"] = new PdfName("/Tx");
            field.Elements["/Ff"] = new PdfInteger(4096);
            field.Elements["/T"] = new PdfString(Id);
            field.Elements["/V"] = new PdfString("");
            field.Elements["/F"] = new PdfInteger(4);
            field.Elements["/DA"] = new PdfString($"/Helv {(int)(FontSize ?? 12)} Tf 0 g");
            field.Elements["/Rect"] = new PdfArray(doc, new PdfReal(left), new PdfReal(top - h), new PdfReal(left + w), new PdfReal(top));
            field.Elements["/P"] = page.Page.Reference!;
            doc.Internals.AddObject(field);

            var annots = page.Page.Elements.GetArray("/Annots");
            if (annots == null)
            {
                annots = new PdfArray(doc);
                page.Page.Elements["/Annots"] = annots;
            }

            annots.Elements.Add(field.Reference!);
            Forms.FormDictionaries.GetAcroForm(doc, true)!.Elements.GetArray("/Fields")!.Elements.Add(field.Reference!);
            Fields.TextAppearance.Set(doc, field, "", true);
        }
    }
}
