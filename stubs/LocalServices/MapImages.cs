// WMS stand-in (LocalServices): answers GetMap, as GDAL's WMS driver asks for map blocks, with a
// plain generated image of exactly WIDTH x HEIGHT in FORMAT. No map is rendered: the image is a
// light grid in the units of BBOX (lines every round step of the box's size), so panning or zooming
// visibly changes it; each layer gets its own tint. Encoding is handed on to Magick.NET.
using System.Globalization;
using ImageMagick;

namespace LocalServices;

public static class MapImages
{
    public static void Map(WebApplication app)
    {
        app.MapGet("/wms", (HttpRequest request) =>
        {
            // WMS parameter names are case-insensitive.
            var q = request.Query.ToDictionary(p => p.Key.ToLowerInvariant(), p => p.Value.ToString());
            string Get(string key) => q.TryGetValue(key, out var value) ? value : string.Empty;

            if (!Get("request").Equals("GetMap", StringComparison.OrdinalIgnoreCase))
                return ServiceException("OperationNotSupported", "Only GetMap is served.");

            var box = Get("bbox").Split(',').Select(v => double.Parse(v, CultureInfo.InvariantCulture)).ToArray();
            if (box.Length != 4 || !int.TryParse(Get("width"), out var width) || !int.TryParse(Get("height"), out var height) ||
                width < 1 || height < 1)
                return ServiceException("MissingParameterValue", "BBOX, WIDTH and HEIGHT are required.");

            MagickFormat? format = Get("format").ToLowerInvariant() switch
            {
                "image/png" => MagickFormat.Png24,
                "image/jpeg" => MagickFormat.Jpeg,
                "image/tiff" => MagickFormat.Tiff,
                _ => null
            };
            if (format is null) return ServiceException("InvalidFormat", $"Format {Get("format")} is not served.");

            var pixels = DrawGrid(box, width, height, Get("layers"));
            using var image = new MagickImage(pixels, new PixelReadSettings((uint)width, (uint)height, StorageType.Char, PixelMapping.RGB));
            image.Format = format.Value;
            return Results.File(image.ToByteArray(), Get("format").ToLowerInvariant());
        });
    }

    /// <summary>
    /// RGB pixels of a light grid over the box [minx, miny, maxx, maxy]: alternate cells are tinted,
    /// and a darker line is drawn where a pixel enters another cell.
    /// </summary>
    private static byte[] DrawGrid(double[] box, int width, int height, string layers)
    {
        var step = Math.Pow(10, Math.Floor(Math.Log10(Math.Max(box[2] - box[0], box[3] - box[1]) / 2)));
        var tint = layers.Sum(c => c) % 3;
        var pixels = new byte[width * height * 3];
        long Cell(double value) => (long)Math.Floor(value / step);
        double X(int i) => box[0] + (i + 0.5) * (box[2] - box[0]) / width;
        double Y(int j) => box[3] - (j + 0.5) * (box[3] - box[1]) / height;

        for (var j = 0; j < height; j++)
        {
            var row = Cell(Y(j));
            var onRowLine = j > 0 && Cell(Y(j - 1)) != row;
            for (var i = 0; i < width; i++)
            {
                var column = Cell(X(i));
                var onLine = onRowLine || (i > 0 && Cell(X(i - 1)) != column);
                var shade = onLine ? 150 : (row + column) % 2 == 0 ? 246 : 236;
                var offset = (j * width + i) * 3;
                for (var c = 0; c < 3; c++)
                    pixels[offset + c] = (byte)(c == tint && !onLine ? shade - 12 : shade);
            }
        }
        return pixels;
    }

    private static IResult ServiceException(string code, string message) =>
        Results.Text($"<?xml version=\"1.0\"?><ServiceExceptionReport version=\"1.1.1\"><ServiceException code=\"{code}\">{message}</ServiceException></ServiceExceptionReport>",
            "application/vnd.ogc.se_xml", statusCode: 400);
}
