using System.Globalization;
using System.Xml.Linq;
using Avalonia.Media.Imaging;
using BeltaBex.Helpers;
using BeltaBex.Services.ApplicationConfiguration;
using BeltaBex.Services.GeoImage.Model;
using BeltaBex.Services.ProjectManager;
using BeltaBex.Services.UserApplicationSetting;
using OSGeo.GDAL;

namespace BeltaBex.Services.GeoImage;

/// <summary>
/// Reads map images from the map server (WMS) through GDAL: GetCadastreXml describes the service
/// for a map type, OpenGeoPortalDatasetSource opens it as one dataset covering the world in
/// EPSG:3857, and each read takes the window around a centre at a scale. GDAL keeps the
/// downloaded tiles in the on-disk cache set up by InitSettings.
/// </summary>
public class GeoImageService : IGeoImage, IDisposable
{
    /// <summary>
    /// The world in EPSG:3857 at 2^30 pixels each way, about 3.7 cm per pixel; GDAL reads coarser
    /// windows from its overviews, each one requested from the server in blocks.
    /// </summary>
    private const double WorldHalfSize = 20037508.342789244;
    private const int WorldSize = 1 << 30;
    private const int BlockSize = 512;
    private const long BytesPerCacheSizeUnit = 1L << 30;

    /// <summary>
    /// Layers of each map type: 0 the cadastral plan of the commune, 1 the parcels, 2 the aerial
    /// photographs.
    /// </summary>
    private static readonly string[] MapTypeLayers =
        ["CP.CadastralParcel,BU.Building", "CADASTRALPARCELS.PARCELLAIRE_EXPRESS", "ORTHOIMAGERY.ORTHOPHOTOS"];

    /// <summary>
    /// Map type of each tag of the project's image files "&lt;project&gt;_&lt;tag&gt;_&lt;scale&gt;.jpg":
    /// the aerial photographs, the cadastral plan (the canvases' map) and the parcels.
    /// </summary>
    private static readonly Dictionary<string, int> ProjectImageMapTypes =
        new() { ["WmsOrtho"] = 2, ["WmsFR"] = 0, ["WmsPci"] = 1 };

    /// <summary>
    /// Scales (N of 1/N) of the project's image files, those the CERFA page offers.
    /// </summary>
    private static readonly int[] ProjectImageScales = [200, 500, 650, 1000, 1250, 1500, 2000, 2500, 4000, 5000];

    private readonly ILogger<GeoImageService> _myLogger =
        Ioc.Default.GetService<ILogger<GeoImageService>>() ??
        throw new InvalidOperationException("ILogger service not found.");

    private readonly IAppConfiguration _appConfiguration =
        Ioc.Default.GetService<IAppConfiguration>() ??
        throw new InvalidOperationException("Configuration service not found.");

    private readonly IUserSettings _userSettings =
        Ioc.Default.GetService<IUserSettings>() ??
        throw new InvalidOperationException("IUserSettings service not found.");

    private readonly IProjectManager _projectManager =
        Ioc.Default.GetService<IProjectManager>() ??
        throw new InvalidOperationException("IProjectManager service not found.");

    /// <summary>
    /// GDAL datasets may not be used from two threads at once.
    /// </summary>
    private readonly object _sourceLock = new();

    private long _cacheMaxSize;
    private string _serviceXml = string.Empty;
    private Dataset? _source;

    public GeoImageModel GeoImageModel { get; } = new();

    /// <summary>
    /// Centre of the next image, [longitude, latitude].
    /// </summary>
    public List<double> GeoCoordinatesCenter { get; set; } = new();

    /// <summary>
    /// Scale of the next image: N of 1/N.
    /// </summary>
    public int GeoScale { get; set; }

    /// <summary>
    /// Sets up GDAL and its tile cache: the GeoImageCacheFolder under the application data
    /// folder, at most the user's cache size in gigabytes (the default cache size when the user
    /// has none). False when the folder or the size is unusable.
    /// </summary>
    public bool InitSettings()
    {
        var settings = _appConfiguration.GeoImageSettings;
        if (string.IsNullOrWhiteSpace(settings.GeoImageCacheFolder) || string.IsNullOrWhiteSpace(settings.GeoImageServerUrl))
            return false;

        var cacheSize = _userSettings.UserGeoImageCacheSize;
        if (cacheSize <= 0) _ = int.TryParse(settings.GeoImageDefaultCacheSize, out cacheSize);
        if (cacheSize <= 0) return false;

        try
        {
            var cacheFolder = Path.Combine(_appConfiguration.AppsConfig.AppDataFolderPath, settings.GeoImageCacheFolder);
            Directory.CreateDirectory(cacheFolder);
            Gdal.AllRegister();
            Gdal.SetConfigOption("GDAL_DEFAULT_WMS_CACHE_PATH", cacheFolder);
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException or DllNotFoundException)
        {
            _myLogger.LogError(e, "Geo image cache or GDAL unusable");
            return false;
        }

        _cacheMaxSize = cacheSize * BytesPerCacheSizeUnit;
        return true;
    }

    /// <summary>
    /// Builds the GDAL WMS service description of a map type (see MapTypeLayers) for the commune
    /// whose INSEE code is given; layers, when given, replaces the map type's layers.
    /// </summary>
    public string GetCadastreXml(int mapType, string inseeCode, string? layers)
    {
        var serverUrl = $"{_appConfiguration.GeoImageSettings.GeoImageServerUrl}?insee={Uri.EscapeDataString(inseeCode ?? string.Empty)}";
        var world = WorldHalfSize.ToString("R", CultureInfo.InvariantCulture);
        var minusWorld = (-WorldHalfSize).ToString("R", CultureInfo.InvariantCulture);

        _serviceXml = new XElement("GDAL_WMS",
            new XElement("Service", new XAttribute("name", "WMS"),
                new XElement("Version", "1.1.1"),
                new XElement("ServerUrl", serverUrl),
                new XElement("SRS", "EPSG:3857"),
                new XElement("ImageFormat", "image/png"),
                new XElement("Layers", layers ?? MapTypeLayers[mapType]),
                new XElement("Styles", string.Empty)),
            new XElement("DataWindow",
                new XElement("UpperLeftX", minusWorld),
                new XElement("UpperLeftY", world),
                new XElement("LowerRightX", world),
                new XElement("LowerRightY", minusWorld),
                new XElement("SizeX", WorldSize),
                new XElement("SizeY", WorldSize)),
            new XElement("BlockSizeX", BlockSize),
            new XElement("BlockSizeY", BlockSize),
            new XElement("Projection", "EPSG:3857"),
            new XElement("BandsCount", 3),
            new XElement("Cache", new XElement("MaxSize", _cacheMaxSize))).ToString(SaveOptions.DisableFormatting);
        return _serviceXml;
    }

    /// <summary>
    /// Opens the service described by the last GetCadastreXml; false when GDAL cannot open it.
    /// </summary>
    public bool OpenGeoPortalDatasetSource()
    {
        CloseGeoPortalDatasetSource();
        try
        {
            lock (_sourceLock) _source = Gdal.Open(_serviceXml, Access.GA_ReadOnly);
            return true;
        }
        catch (ApplicationException e)
        {
            _myLogger.LogError(e, "Geo image source not opened");
            return false;
        }
    }

    /// <summary>
    /// Reads the image centred on GeoCoordinatesCenter at GeoScale into GeoImageModel.Dataset, the
    /// screen image when isScreenImage is true, else the DP image; progress goes from 0 to 1.
    /// Without an open source nothing is read.
    /// </summary>
    public async Task GetGeoImagesAsync(bool isScreenImage, IProgress<double> progress)
    {
        if (_source == null) return;

        var bbox = GeoImageModel.ComputeBBox(isScreenImage, GeoScale, GeoCoordinatesCenter.ToArray());
        var dataset = await Task.Run(() => ReadBoundingBox(bbox, progress));
        if (dataset == null) return;

        GeoImageModel.Dataset?.Dispose();
        GeoImageModel.Dataset = dataset;
    }

    /// <summary>
    /// Reads the image of a box computed by GeoImageModel.ComputeBBox from the map type of the
    /// commune, as a bitmap; null when the service cannot be used. The box and its pixel ratio
    /// fix the image, whatever isScreenImage says.
    /// </summary>
    public async Task<WriteableBitmap?> LoadGeoImagesAsync(bool isScreenImage, Dictionary<string, List<double>> bbox,
        int mapType, string inseeCode, IProgress<double> progress)
    {
        if (!InitSettings()) return null;

        GetCadastreXml(mapType, inseeCode, null);
        if (!OpenGeoPortalDatasetSource()) return null;

        using var dataset = await Task.Run(() => ReadBoundingBox(bbox, progress));
        CloseGeoPortalDatasetSource();
        return dataset?.CreateWriteableBitmap();
    }

    /// <summary>
    /// Reads the DP image of a map type around geoPosition [longitude, latitude] at geoScale and
    /// saves it at path; false when it could not be read.
    /// </summary>
    public async Task<bool> SaveGeoImageAsync(string path, int mapType, int geoScale, double[] geoPosition,
        string inseeCode, IProgress<double> progress)
    {
        var geoImage = await LoadGeoImagesAsync(false, GeoImageModel.ComputeBBox(false, geoScale, geoPosition),
            mapType, inseeCode, progress);
        if (geoImage is null) return false;
        geoImage.Save(path);
        return true;
    }

    /// <summary>
    /// Saves the DP image of each map type at each scale around the current project's address in
    /// the project folder; progressScale gives the fraction of the images done, progressImage the
    /// percentage read of the current one. Throws OperationCanceledException once the token is
    /// cancelled.
    /// </summary>
    public async Task LoadGeoImage(IProgress<double> progressScale, IProgress<double> progressImage,
        CancellationToken cancellationToken)
    {
        var project = _projectManager.CurrentProject!;
        var address = project.Address.Address;
        var imageProgress = new Progress<double>(value => progressImage.Report(value * 100));
        var done = 0;
        foreach (var (tag, mapType) in ProjectImageMapTypes)
        foreach (var scale in ProjectImageScales)
        {
            cancellationToken.ThrowIfCancellationRequested();
            await SaveGeoImageAsync(Path.Combine(project.FolderPath, $"{project.Name}_{tag}_{scale}.jpg"), mapType,
                scale, address.geometry.coordinates.ToArray(), address.properties?.citycode ?? string.Empty,
                imageProgress);
            progressScale.Report(++done / (double)(ProjectImageMapTypes.Count * ProjectImageScales.Length));
        }
    }

    /// <summary>
    /// Reads the box [west, north, east, south] at its pixel ratio into an in-memory dataset (GDAL
    /// translate), or null when the read fails.
    /// </summary>
    private Dataset? ReadBoundingBox(Dictionary<string, List<double>> bbox, IProgress<double> progress)
    {
        var box = bbox["BoundingBox"];
        var ratio = bbox["PixelRatio"];
        var (west, north) = GeoImageModel.ToWebMercator(box[0], box[1]);
        var (east, south) = GeoImageModel.ToWebMercator(box[2], box[3]);
        var width = (int)Math.Round((box[2] - box[0]) / ratio[0]);
        var height = (int)Math.Round((box[1] - box[3]) / ratio[1]);

        string[] arguments =
        [
            "-of", "MEM",
            "-projwin", .. new[] { west, north, east, south }.Select(v => v.ToString("R", CultureInfo.InvariantCulture)),
            "-outsize", width.ToString(CultureInfo.InvariantCulture), height.ToString(CultureInfo.InvariantCulture)
        ];
        try
        {
            using var options = new GDALTranslateOptions(arguments);
            lock (_sourceLock)
            {
                if (_source == null) return null;
                return Gdal.Translate(string.Empty, _source, options, (complete, _, _) =>
                {
                    progress.Report(complete);
                    return 1;
                }, null);
            }
        }
        catch (ApplicationException e)
        {
            _myLogger.LogError(e, "Geo image not read");
            return null;
        }
    }

    public void CloseGeoPortalDatasetSource()
    {
        lock (_sourceLock)
        {
            _source?.Dispose();
            _source = null;
        }
    }

    public void Dispose()
    {
        CloseGeoPortalDatasetSource();
        GeoImageModel.Dataset?.Dispose();
        GeoImageModel.Dataset = null;
    }
}
