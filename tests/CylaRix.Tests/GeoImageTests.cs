/*
 * Tests GeoImageService and the CERFA page's map loading against a small HttpListener that answers
 * WMS requests. WmsListener points the shared GeoImageServerUrl at itself for its lifetime and
 * restores the old value on Dispose. ReadScreenImageAsync follows the call order the service
 * needs: InitSettings, GetCadastreXml, OpenGeoPortalDatasetSource, centre and scale, then
 * GetGeoImagesAsync. The tests check the bitmap size and centre pixel, the query parameters, the
 * progress values, converting a pixel back to coordinates, the failure path and the saved image
 * files.
 */
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using Avalonia.Headless.XUnit;
using BeltaBex.Helpers;
using BeltaBex.Models.Address;
using BeltaBex.Services.GeoImage;
using BeltaBex.Services.GeoImage.Model;
using BeltaBex.Services.ProjectManager;
using CommunityToolkit.Mvvm.DependencyInjection;
using CylaRix.Ui.ViewModels.Pages.Dp.MenuTop;
using Microsoft.Extensions.DependencyInjection;
using OSGeo.OSR;
using SkiaSharp;
using Xunit;

namespace CylaRix.Tests;

/// <summary>
/// The map image service reading through GDAL (stubs/OSGeo, libgdal32) from a WMS answered by a
/// small HTTP listener on 127.0.0.1.
/// </summary>
public class GeoImageTests
{
    /// <summary>
    /// Longitude comes first, then latitude, matching the order used by the assertions at the end.
    /// </summary>
    private static readonly double[] Centre = [2.35, 48.85];
    private const int Scale = 500;

    /// <summary>
    /// Answers every WMS GetMap with a plain PNG of the asked size, records the queries, and
    /// points the settings at itself (a new port each time, so GDAL's cache never answers).
    /// </summary>
    private sealed class WmsListener : IDisposable
    {
        private readonly HttpListener _listener = new();
        private readonly string _serverUrl;
        public List<string> Queries { get; } = new();
        public bool Fails { get; init; }

        public WmsListener()
        {
            // Port 0 makes the operating system choose a free port. The probe is stopped so
            // HttpListener can bind to that port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            _listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            _listener.Start();
            _ = Task.Run(Serve);

            // Ensure must run before AppConfig is read, so the saved URL is the configured one.
            TestServices.Ensure();
            _serverUrl = TestServices.AppConfig.GeoImageSettings.GeoImageServerUrl;
            TestServices.AppConfig.GeoImageSettings.GeoImageServerUrl = $"http://127.0.0.1:{port}/wms";
        }

        private async Task Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                // Once Stop is called, GetContextAsync throws, and that ends the serve loop.
                try { context = await _listener.GetContextAsync(); }
                catch (Exception) { return; }
                var query = context.Request.QueryString;
                // The lock is needed because Serve runs on a pool thread while the test thread
                // reads Queries.
                lock (Queries) Queries.Add(context.Request.Url!.Query);
                if (Fails)
                {
                    context.Response.StatusCode = 500;
                    context.Response.Close();
                    continue;
                }
                // The PNG has exactly the width and height asked for, filled with one colour that
                // the pixel check looks for.
                using var bitmap = new SKBitmap(int.Parse(query["width"]!), int.Parse(query["height"]!));
                bitmap.Erase(new SKColor(200, 100, 50));
                var png = bitmap.Encode(SKEncodedImageFormat.Png, 100).ToArray();
                context.Response.ContentType = "image/png";
                await context.Response.OutputStream.WriteAsync(png);
                context.Response.Close();
            }
        }

        public void Dispose()
        {
            _listener.Stop();
            // The other tests read the map from the local stand-in again.
            TestServices.AppConfig.GeoImageSettings.GeoImageServerUrl = _serverUrl;
        }
    }

    private sealed class ListProgress : IProgress<double>
    {
        public List<double> Values { get; } = new();
        /// <summary>
        /// Reports can arrive from other threads, so additions to the list are locked.
        /// </summary>
        public void Report(double value) { lock (Values) Values.Add(value); }
    }

    private static async Task<GeoImageService> ReadScreenImageAsync(IProgress<double> progress)
    {
        var service = new GeoImageService();
        Assert.True(service.InitSettings());
        service.GetCadastreXml(1, "75056", null);
        Assert.True(service.OpenGeoPortalDatasetSource());
        // A copy is passed, so the service never changes the shared Centre array.
        service.GeoCoordinatesCenter = [.. Centre];
        service.GeoScale = Scale;
        await service.GetGeoImagesAsync(true, progress);
        return service;
    }

    [AvaloniaFact]
    public async Task Map_image_is_read_from_the_WMS_around_the_centre_and_becomes_a_bitmap_of_the_screen_image_size()
    {
        using var wms = new WmsListener();
        var progress = new ListProgress();
        using var service = await ReadScreenImageAsync(progress);

        var bitmap = service.GeoImageModel.Dataset!.CreateWriteableBitmap();

        // 1096 by 1188 is the screen image size the service produces.
        Assert.Equal(new Avalonia.PixelSize(1096, 1188), bitmap.PixelSize);
        using (var buffer = bitmap.Lock())
        {
            var pixel = new byte[4];
            // Row 594 and column 548 are half of 1188 and 1096, the centre pixel, at 4 bytes per
            // pixel. The served colour must come back unchanged with full alpha.
            Marshal.Copy(buffer.Address + (594 * buffer.RowBytes + 548 * 4), pixel, 0, 4);
            Assert.Equal(new byte[] { 200, 100, 50, 255 }, pixel);
        }
        Assert.NotEmpty(wms.Queries);
        Assert.All(wms.Queries, q => Assert.Contains("insee=75056", q));
        // The first request asks for the cadastral layer in EPSG:3857 for the chosen commune.
        Assert.Contains("layers=CADASTRALPARCELS.PARCELLAIRE_EXPRESS", wms.Queries[0]);
        Assert.Contains("srs=EPSG:3857", wms.Queries[0]);
        // Progress must finish at 1 and never leave the range 0 to 1.
        Assert.Equal(1, progress.Values.Last());
        Assert.All(progress.Values, v => Assert.InRange(v, 0, 1));
    }

    [AvaloniaFact]
    public async Task A_pixel_offset_through_the_geotransform_and_3857_to_4326_gives_the_moved_centre()
    {
        using var wms = new WmsListener();
        using var service = await ReadScreenImageAsync(new ListProgress());
        var geoTransform = new double[6];
        service.GeoImageModel.Dataset!.GetGeoTransform(geoTransform);

        // 100 pixels right of and 50 above the image centre (548, 594), as the pan does.
        double column = 548 + 100, row = 594 - 50;
        // This is GDAL's affine geotransform: X = GT0 + GT1·col + GT2·row and Y = GT3 + GT4·col +
        // GT5·row. Rows grow downwards, so row 544 lies above the centre.
        var point = new[]
        {
            geoTransform[0] + geoTransform[1] * column + geoTransform[2] * row,
            geoTransform[3] + geoTransform[4] * column + geoTransform[5] * row,
            0
        };
        var source = new SpatialReference("");
        source.ImportFromEPSG(3857);
        var target = new SpatialReference("");
        target.ImportFromEPSG(4326);
        // TransformPoint writes into point in place. With EPSG:4326 the result is latitude in
        // point[0] and longitude in point[1].
        new CoordinateTransformation(source, target).TransformPoint(point);

        // PixelRatio holds degrees per pixel, longitude then latitude. For example, 50 pixels up
        // moves the latitude by 50 × pixelRatio[1].
        var pixelRatio = new GeoImageModel().ComputeBBox(true, Scale, Centre)["PixelRatio"];
        Assert.Equal(Centre[1] + 50 * pixelRatio[1], point[0], 6);
        Assert.Equal(Centre[0] + 100 * pixelRatio[0], point[1], 6);
    }

    [AvaloniaFact]
    public async Task A_failing_WMS_leaves_no_image_instead_of_throwing()
    {
        // With Fails set, every request gets a 500 status and an empty body.
        using var wms = new WmsListener { Fails = true };
        using var service = await ReadScreenImageAsync(new ListProgress());

        Assert.NotEmpty(wms.Queries);
        // A failed download leaves Dataset null and throws nothing.
        Assert.Null(service.GeoImageModel.Dataset);
    }

    /// <summary>
    /// Choosing the address on the CERFA page saves the project's map images, three map types at
    /// each scale the page offers (local stand-in WMS); then the page shows the aerial one at 1/1000.
    /// </summary>
    [AvaloniaFact]
    public async Task Cerfa_address_saves_the_project_map_images_and_shows_the_aerial_one()
    {
        LocalServices.EnsureStarted();
        TestServices.Ensure();
        // As in the program, the project list page exists before the CERFA page loads images.
        Ioc.Default.GetRequiredService<SelectProjectViewModel>();
        var projectManager = Ioc.Default.GetRequiredService<IProjectManager>();
        projectManager.CreateNewProject("Carte-" + Guid.NewGuid().ToString("N")[..8]);
        var project = projectManager.CurrentProject!;
        var cerfa = Ioc.Default.GetRequiredService<CerfaViewModel>();
        // The page is entered before the address is set, as the program does.
        cerfa.OnNavigatedTo();

        // Setting the address starts the map image download.
        cerfa.CurrentAddress = new AddressModel
        {
            Address = new AddressFeature
            {
                geometry = new AddressGeometry { coordinates = [.. Centre] },
                properties = new AddressProperties { label = "Paris", citycode = "75056" }
            }
        };
        // The loop waits up to 1200 × 50 ms, which is 60 s. It ends once the progress bar is
        // hidden, 30 JPEG files exist and the shown image is 2192 pixels wide.
        for (var wait = 0; wait < 1200 && (cerfa.ProgressBarGeoDownloadIsVisible
                 || Directory.GetFiles(project.FolderPath, "*.jpg").Length < 30
                 || cerfa.CerfaGeoImage?.PixelSize.Width != 2192); wait++)
            await Task.Delay(50);
        cerfa.OnNavigatingFrom();

        var saved = Directory.GetFiles(project.FolderPath, "*.jpg").Select(Path.GetFileName).ToList();
        Assert.Contains($"{project.Name}_WmsOrtho_1000.jpg", saved);
        Assert.Contains($"{project.Name}_WmsFR_200.jpg", saved);
        Assert.Contains($"{project.Name}_WmsPci_5000.jpg", saved);
        // 30 files means three map types at each of ten scales.
        Assert.Equal(30, saved.Count);
        Assert.False(cerfa.ProgressBarGeoDownloadIsVisible);
        // 2192 by 2376 is twice the screen image size of 1096 by 1188.
        Assert.Equal(new Avalonia.PixelSize(2192, 2376), cerfa.CerfaGeoImage!.PixelSize);
    }
}
