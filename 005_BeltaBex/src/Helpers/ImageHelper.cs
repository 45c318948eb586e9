using Avalonia.Media.Imaging;
using Avalonia.Platform;
using ImageMagick;

namespace BeltaBex.Helpers;

/// <summary>
/// Image loading and resized copies for the views and the PDF export.
/// </summary>
public static class ImageHelper
{
    private const double PdfExportDpi = 300;
    private static readonly ILogger MyLogger = Ioc.Default.GetRequiredService<ILoggerFactory>().CreateLogger(typeof(ImageHelper));

    /// <summary>
    /// Loads a bitmap from an avares:// resource of the application.
    /// </summary>
    public static Bitmap LoadBitmapFromResource(string resourceUri)
    {
        using var stream = AssetLoader.Open(new Uri(resourceUri));
        return new Bitmap(stream);
    }

    /// <summary>
    /// Reads any image format Magick knows into an Avalonia bitmap; null when the file is missing
    /// or cannot be read.
    /// </summary>
    public static Bitmap? MagickImageToAvaloniaBitmap(string? imagePath)
    {
        if (string.IsNullOrEmpty(imagePath) || !File.Exists(imagePath)) return null;

        try
        {
            using var image = new MagickImage(imagePath);
            using var stream = new MemoryStream(image.ToByteArray(MagickFormat.Png));
            return new Bitmap(stream);
        }
        catch (Exception ex)
        {
            MyLogger.LogError(ex, "Unable to read image {Path}", imagePath);
            return null;
        }
    }

    /// <summary>
    /// Copies the image into the folder under its own file name, shrunk to fit widthCm x heightCm
    /// at the given resolution.
    /// </summary>
    public static void CopyImageToFolder(string imagePath, string folderPath, double widthCm, double heightCm, int dpi)
    {
        var destination = Path.Combine(folderPath, Path.GetFileName(imagePath));
        ResizeImage(imagePath, destination, widthCm / 2.54 * dpi, heightCm / 2.54 * dpi, dpi);
    }

    /// <summary>
    /// Writes a copy of the image shrunk to fit a box of widthPoints x heightPoints (1/72 inch) at
    /// 300 dpi, for placing in a PDF.
    /// </summary>
    public static void CopyImageToFitPdfExport(string imagePath, string destinationPath, double widthPoints, double heightPoints)
    {
        ResizeImage(imagePath, destinationPath, widthPoints / 72 * PdfExportDpi, heightPoints / 72 * PdfExportDpi, PdfExportDpi);
    }

    /// <summary>
    /// The RentaRa 3D render of a view, as exported into the project folder. Throws
    /// ArgumentException when the folder or the view is empty.
    /// </summary>
    public static string GetDefaultRentaRaImagePath(string folderPath, string currentView)
    {
        if (string.IsNullOrEmpty(folderPath) || string.IsNullOrEmpty(currentView))
            throw new ArgumentException("Project folder and view are required.");

        return Path.Combine(folderPath, $"rentara_{currentView}.png");
    }

    private static void ResizeImage(string source, string destination, double maxWidthPixels, double maxHeightPixels, double dpi)
    {
        using var image = new MagickImage(source);
        image.AutoOrient();
        image.Resize(new MagickGeometry((uint)Math.Round(maxWidthPixels), (uint)Math.Round(maxHeightPixels)) { Greater = true });
        image.Density = new Density(dpi);
        image.Write(destination);
    }
}
