// Part of the iText stand-in (see Kernel.cs): the fonts PDFsharp draws with. Font programs handed to
// PdfFontFactory are kept under a family name of their own; text given no font uses a Helvetica-like
// sans serif from the system (Debian package fonts-dejavu-core).

using System.Collections.Concurrent;
using System.Security.Cryptography;
using PdfSharp.Drawing;
using PdfSharp.Fonts;

namespace iText;

internal class FontStore : IFontResolver
{
    internal const string DefaultFamily = "itext-default";

    private static readonly string[] DefaultFontFiles =
    [
        "/usr/share/fonts/truetype/dejavu/DejaVuSans.ttf",
        "/usr/share/fonts/truetype/liberation/LiberationSans-Regular.ttf",
        @"C:\Windows\Fonts\arial.ttf"
    ];

    private static readonly ConcurrentDictionary<string, byte[]> Fonts = new();

    static FontStore()
    {
        GlobalFontSettings.FontResolver = new FontStore();
    }

    /// <summary>Keeps the font program and returns its family name (the same bytes give the same name).</summary>
    internal static string Register(byte[] fontProgram)
    {
        var name = "itext-" + Convert.ToHexString(SHA1.HashData(fontProgram));
        Fonts.TryAdd(name, fontProgram);
        return name;
    }

    /// <summary>A PDFsharp font of the given family (null: the default one), optionally drawn bolder.</summary>
    internal static XFont Get(string? familyName, double size, bool bold)
        => new(familyName ?? DefaultFamily, size, bold ? XFontStyleEx.Bold : XFontStyleEx.Regular,
            new XPdfFontOptions(PdfSharp.Pdf.PdfFontEncoding.Unicode));

    public FontResolverInfo? ResolveTypeface(string familyName, bool bold, bool italic)
    {
        if (familyName == DefaultFamily)
            Fonts.GetOrAdd(DefaultFamily, _ => File.ReadAllBytes(DefaultFontFiles.First(File.Exists)));
        // Each family has one face: bold is simulated.
        return Fonts.ContainsKey(familyName) ? new FontResolverInfo(familyName, bold, italic) : null;
    }

    public byte[]? GetFont(string faceName) => Fonts.TryGetValue(faceName, out var data) ? data : null;
}
