using OSGeo.GDAL;

namespace BeltaBex.Services.GeoImage.Model;

/// <summary>
/// A downloaded map image and the geometry of the map images: the DP image is 2192 × 2376 pixels,
/// four image pixels per pixel of the 548 × 594 canvas, printed at 300 dpi so that the map keeps
/// its scale on paper; the image shown on screen has one pixel per canvas pixel and is twice the
/// canvas each way, so it can be panned.
/// </summary>
public class GeoImageModel
{
    private const int ImageWidth = 2192;
    private const int ImageHeight = 2376;
    private const int ScreenImageWidth = 1096;
    private const int ScreenImageHeight = 1188;
    private const int ImagePixelsPerCanvasPixel = 4;
    private const double MetresPerInch = 0.0254;
    private const double ImageDpi = 300;

    /// <summary>
    /// Radius of the sphere of EPSG:3857 (Web Mercator), the reference the images are read in.
    /// </summary>
    private const double EarthRadius = 6378137;

    /// <summary>
    /// The image last read, in EPSG:3857; null until a read succeeds.
    /// </summary>
    public Dataset? Dataset { get; set; }

    /// <summary>
    /// Returns, for an image centred on geoPositionArray [longitude, latitude] at the scale
    /// 1/geoImageScaleFactor, "BoundingBox" [west longitude, north latitude, east longitude,
    /// south latitude] and "PixelRatio" [degrees of longitude, degrees of latitude per pixel].
    /// isScreenImage selects the image shown on screen instead of the DP image.
    /// </summary>
    public Dictionary<string, List<double>> ComputeBBox(bool isScreenImage, double geoImageScaleFactor, double[] geoPositionArray)
    {
        var width = isScreenImage ? ScreenImageWidth : ImageWidth;
        var height = isScreenImage ? ScreenImageHeight : ImageHeight;
        // Ground metres per pixel: at 1/500 a DP pixel (1/300 inch) is 500 × 0.0254 / 300 = 4.2 cm;
        // a screen pixel is four DP pixels. Web Mercator stretches ground lengths by 1/cos(latitude).
        var metresPerPixel = geoImageScaleFactor * MetresPerInch / ImageDpi * (isScreenImage ? ImagePixelsPerCanvasPixel : 1);
        var mercatorPerPixel = metresPerPixel / Math.Cos(geoPositionArray[1] * Math.PI / 180);

        var (centreX, centreY) = ToWebMercator(geoPositionArray[0], geoPositionArray[1]);

        var west = ToLongitude(centreX - width / 2d * mercatorPerPixel);
        var east = ToLongitude(centreX + width / 2d * mercatorPerPixel);
        var north = ToLatitude(centreY + height / 2d * mercatorPerPixel);
        var south = ToLatitude(centreY - height / 2d * mercatorPerPixel);

        return new Dictionary<string, List<double>>
        {
            { "BoundingBox", [west, north, east, south] },
            { "PixelRatio", [(east - west) / width, (north - south) / height] }
        };
    }

    /// <summary>
    /// Longitude and latitude in degrees to EPSG:3857 metres.
    /// </summary>
    internal static (double X, double Y) ToWebMercator(double longitude, double latitude) =>
        (longitude * Math.PI / 180 * EarthRadius, Math.Log(Math.Tan(Math.PI / 4 + latitude * Math.PI / 360)) * EarthRadius);

    private static double ToLongitude(double x) => x / EarthRadius * 180 / Math.PI;

    private static double ToLatitude(double y) => (2 * Math.Atan(Math.Exp(y / EarthRadius)) - Math.PI / 2) * 180 / Math.PI;
}
