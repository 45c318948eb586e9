/*
 * Tests the service classes directly, outside the UI. It covers the JSON project store's save,
 * reload and delete, the settings file's first run, and address lookup parsing of canned GeoJSON
 * served by a local HttpListener. It also covers pool data read from xlsx fixtures through a
 * file-backed IDownloader, and the Downloader's choice among sources and its progress reports.
 * Three nested helpers support these: RecordingProgress keeps every reported value, FileDownloader
 * returns a fixture file, and LocalHttpServer answers each request from a route function,
 * returning 404 for null and recording each raw URL.
 */
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Text;
using BeltaBex.AvaloniaUtils;
using BeltaBex.Models.ApplicationConfiguration;
using BeltaBex.Models.Parcel;
using BeltaBex.Services.AddressLookup;
using BeltaBex.Services.Downloader;
using BeltaBex.Services.PoolData;
using BeltaBex.Services.ProjectManager;
using BeltaBex.Services.UserApplicationSetting;
using Xunit;

namespace CylaRix.Tests;

/// <summary>
/// The 005 services through their real classes: project store, user settings, address lookup,
/// pool data and downloader. HTTP answers come from a listener on 127.0.0.1.
/// </summary>
public class BeltaBexTests
{
    /// <summary>
    /// xUnit builds a new instance per test, so this runs before every test.
    /// </summary>
    public BeltaBexTests() => TestServices.Ensure();

    /// <summary>
    /// One parcel feature with a point geometry and a small square polygon in truegeometry. The
    /// store test and the parcel lookup routes share it.
    /// </summary>
    private const string ParcelJson = """
        {"type":"FeatureCollection","features":[{"type":"Feature","geometry":{"type":"Point","coordinates":[2.3311,48.869]},
        "properties":{"id":"751020000AB0012","departmentcode":"75","municipalitycode":"102","section":"AB","sheet":"1","number":"0012","city":"Paris",
        "truegeometry":{"type":"Polygon","coordinates":[[[2.331,48.8689],[2.3312,48.8689],[2.3312,48.8691],[2.331,48.8691],[2.331,48.8689]]]},"_type":"parcel"}}]}
        """;

    private const string AddressJson = """
        {"type":"FeatureCollection","features":[{"type":"Feature","geometry":{"type":"Point","coordinates":[2.3311,48.869]},
        "properties":{"label":"10 Rue de la Paix 75002 Paris","score":0.97,"housenumber":"10","id":"75102_7000_00010","name":"10 Rue de la Paix",
        "postcode":"75002","citycode":"75102","city":"Paris","context":"75, Paris","type":"housenumber","importance":0.7,"street":"Rue de la Paix","_type":"address"}}]}
        """;

    /// <summary>
    /// A municipality feature, the answer to a postal-code town search.
    /// </summary>
    private const string TownJson = """
        {"type":"FeatureCollection","features":[{"type":"Feature","geometry":{"type":"Point","coordinates":[2.34,48.86]},
        "properties":{"label":"Paris","postcode":"75002","citycode":"75102","city":"Paris","type":"municipality","_type":"address"}}]}
        """;

    [Fact]
    public async Task ProjectStore_SavesReloadsAndDeletesProject()
    {
        var culture = CultureInfo.CurrentCulture;
        // The culture is fixed so number and date handling in save and load does not depend on the
        // machine. The finally block restores it even when an assertion fails.
        CultureInfo.CurrentCulture = new CultureInfo("en-US");
        try
        {
            var name = "Projet-" + Guid.NewGuid().ToString("N")[..8];
            // A fresh ProjectManagerJson rather than the container's instance. The second instance
            // below can only see the data by reading it back from disk.
            var manager = new ProjectManagerJson();
            manager.CreateNewProject(name);
            var project = manager.CurrentProject!;
            Assert.NotNull(project.Address);

            project.Declarant.Individual.FirstName = "Jeanne";
            project.Declarant.Individual.BirthDate = "13/04/1980";
            // The parcel is the first feature deserialized from ParcelJson and marked selected.
            project.ParcelList = [new ParcelModel { Parcel = Newtonsoft.Json.JsonConvert.DeserializeObject<ParcelRoot>(ParcelJson)!.features[0], IsSelected = true }];
            project.CompletedViewStatuses["Declarant"] = true;
            project.ParcelPosition = new ParcelPosition("75002", "Paris", "AB", "0012", []);
            // The later reload relies on this call having written the project to disk.
            manager.NotifyProjectStateChanged();

            // A new manager rescans the projects folder, so every assertion below reads reloaded
            // data.
            var reloaded = new ProjectManagerJson();
            await reloaded.RefreshAvailableProjectsAsync();
            var loaded = reloaded.AvailableProjects.Single(p => p.Name == name);

            Assert.Equal("Jeanne", loaded.Declarant.Individual.FirstName);
            Assert.Equal("13/04/1980", loaded.Declarant.Individual.BirthDate);
            var parcel = Assert.Single(loaded.ParcelList);
            Assert.Equal("AB", parcel!.Parcel.properties.section);
            Assert.True(parcel.IsSelected);
            // The polygon is 0.0002° square near 48.87° N, about 14.6 m by 22.2 m, which is
            // roughly 326 m². The accepted range is 320 to 332.
            Assert.InRange(parcel.Area, 320, 332);
            // Reloading must give back an ObservableDictionary, not a plain dictionary.
            Assert.IsType<ObservableDictionary<string, bool>>(loaded.CompletedViewStatuses);
            Assert.True(loaded.CompletedViewStatuses["Declarant"]);
            Assert.Equal("Paris", loaded.ParcelPosition.Town);

            // Deleting removes both the project's folder and its entry in AvailableProjects.
            reloaded.DeleteProject(loaded);
            Assert.False(Directory.Exists(Path.Combine(TestServices.ProjectsFolder, name)));
            Assert.DoesNotContain(reloaded.AvailableProjects, p => p.Name == name);
        }
        finally
        {
            CultureInfo.CurrentCulture = culture;
        }
    }

    [Fact]
    public async Task UserSettings_FirstRunTakesDefaultsAndReloads()
    {
        // A unique file under the test root, so every run is a first run.
        var file = Path.Combine(TestServices.Root, "settings-" + Guid.NewGuid().ToString("N") + ".json");
        // The using block disposes the first instance before a second one reads the same file.
        using (var settings = new UserSettingsJson { UserSettingsFile = file })
        {
            await settings.LoadSettingsAsync();
            // Loading when no file exists creates the file and fills in the defaults checked here.
            Assert.True(File.Exists(file));
            Assert.Equal("fr-FR", settings.UserLanguage);
            Assert.Equal("Left", settings.UserMainMenuPosition);
            Assert.Equal(5, settings.UserGeoImageCacheSize);

            settings.UserName = "marie";
            ((IUserSettings)settings).NotifyUserSettingsStateChanged();
        }

        // A separate instance on the same file reads back both the changed user name and the
        // default language.
        using var again = new UserSettingsJson { UserSettingsFile = file };
        await again.LoadSettingsAsync();
        Assert.Equal("marie", again.UserName);
        Assert.Equal("fr-FR", again.UserLanguage);
    }

    [Fact]
    public async Task AddressLookup_ParsesAddressesTownsParcelsAndParcelAddress()
    {
        // Routes by path and query parameter. Any other request gets 404 because the route returns
        // null.
        using var server = new LocalHttpServer(request => request.Url!.AbsolutePath switch
        {
            "/search" when request.QueryString["index"] == "address" => AddressJson,
            "/search" when request.QueryString["type"] == "municipality" => TownJson,
            "/search" when request.QueryString["index"] == "parcel" => ParcelJson,
            "/reverse" when request.QueryString["searchgeom"]?.Contains("Polygon") == true => AddressJson,
            _ => null
        });
        // The trailing slash is trimmed so the lookup's request paths arrive as /search and
        // /reverse, which the routes match.
        var lookup = new AddressLookup(new AppConfigurationModel { GeoPortalSettings = { GeoAddressSearchUrl = server.BaseUrl.TrimEnd('/') } }, new HttpClient());

        var addresses = await lookup.GetGeoPortalAddressListAsync("10 rue de la Paix");
        Assert.Equal("10 Rue de la Paix 75002 Paris", Assert.Single(addresses).ToString());
        // The first recorded raw URL shows that spaces in the query are sent percent-encoded.
        Assert.Contains("q=10%20rue%20de%20la%20Paix", server.Requests[0]);

        var towns = await lookup.GetTownListFromPostalCodeAsync("75002");
        Assert.Equal("Paris", Assert.Single(towns).Address.properties!.city);

        // The arguments are municipality code, department code, section and number, matching the
        // parcel in ParcelJson.
        var parcels = await lookup.GetGeoPortalParcelListAsync("102", "75", "AB", "0012");
        var parcel = Assert.Single(parcels!);
        Assert.Equal("0012", parcel.Parcel.properties.number);

        // /reverse is answered only when searchgeom contains a polygon, so a result proves the
        // parcel's polygon was sent.
        var parcelAddress = await lookup.GetAddressFromParcelAsync(parcel);
        Assert.Equal("75102", parcelAddress!.Address.properties!.citycode);
    }

    [Fact]
    public async Task AddressLookup_PostalCodeWithoutTownThrows()
    {
        using var server = new LocalHttpServer(_ => """{"type":"FeatureCollection","features":[]}""");
        var lookup = new AddressLookup(new AppConfigurationModel { GeoPortalSettings = { GeoAddressSearchUrl = server.BaseUrl.TrimEnd('/') } }, new HttpClient());

        // Every search returns an empty feature list. ThrowsAsync<Exception> requires exactly
        // Exception, not a derived type.
        await Assert.ThrowsAsync<Exception>(() => lookup.GetTownListFromPostalCodeAsync("99999"));
    }

    [Fact]
    public async Task PoolData_ReadsPoolsFromXlsxStream()
    {
        // The downloader stub returns the fixture file whatever path the service asks for.
        var service = new PoolDataService(new FileDownloader(Path.Combine(AppContext.BaseDirectory, "Data", "pooldata.xlsx")));

        await service.InitializeAsync();

        Assert.NotNull(service.PoolData);
        Assert.Equal(2, service.PoolData!.Count);
        // The first sheet row becomes name, length, width and depth, in that order.
        Assert.Equal(new PoolData("Lagon", 8m, 4m, 1.5m), service.PoolData[0]);
    }

    [Fact]
    public async Task PoolData_KeepsAPoolWithAnEmptyCell()
    {
        var service = new PoolDataService(new FileDownloader(Path.Combine(AppContext.BaseDirectory, "Data", "pooldata_empty_cell.xlsx")));

        await service.InitializeAsync();

        // A row with an empty depth cell is kept, with a null depth, instead of being dropped.
        Assert.Equal([new PoolData("Lagon", 8m, 4m, 1.5m), new PoolData("Ondine", 6m, 3m, null)], service.PoolData!);
    }

    [Fact]
    public async Task Downloader_TakesAnsweringSourceAndReportsProgress()
    {
        var content = Encoding.UTF8.GetBytes("contenu statique");
        using var failing = new LocalHttpServer(_ => null);
        using var working = new LocalHttpServer(request => request.Url!.AbsolutePath switch
        {
            "/static/" => "ok",
            "/static/templates/cerfa.pdf" => Encoding.UTF8.GetString(content),
            _ => null
        });
        // Three sources are listed. The first is a port nobody listens on, the second answers 404
        // to everything, and the third serves the file under "static/". Only the third answers its
        // base path, with "ok".
        var config = new AppConfigurationModel { AppsConfig = { StaticContentUrls = [LocalHttpServer.UnusedUrl(), failing.BaseUrl, working.BaseUrl + "static/"] } };
        var progress = new RecordingProgress();

        await using var stream = await new Downloader(config, new HttpClient()).DownloadFromFastestSource("templates/cerfa.pdf", progress);

        // The returned stream is rewound to its start so callers can read it immediately.
        Assert.Equal(0, stream.Position);
        // The cast requires the result to be a MemoryStream holding exactly the served bytes.
        Assert.Equal(content, ((MemoryStream)stream).ToArray());
        // The last progress report must be 100.
        Assert.Equal(100, progress.Values[^1]);
    }

    [Fact]
    public async Task Downloader_ThrowsWhenNoSourceAnswers()
    {
        var config = new AppConfigurationModel { AppsConfig = { StaticContentUrls = [LocalHttpServer.UnusedUrl()] } };

        // With only a dead source the call fails with exactly HttpRequestException.
        await Assert.ThrowsAsync<HttpRequestException>(() => new Downloader(config, new HttpClient()).DownloadFromFastestSource("pooldata.xlsx"));
    }

    private sealed class RecordingProgress : IProgress<double>
    {
        public List<double> Values { get; } = [];
        /// <summary>
        /// Keeps every reported value in order, so Values[^1] is the final report.
        /// </summary>
        public void Report(double value) => Values.Add(value);
    }

    private sealed class FileDownloader(string path) : IDownloader
    {
        /// <summary>
        /// Ignores both the requested path and the progress, and reads the file into a new
        /// MemoryStream on every call.
        /// </summary>
        public Task<Stream> DownloadFromFastestSource(string relativePath, IProgress<double> progress = null!) =>
            Task.FromResult<Stream>(new MemoryStream(File.ReadAllBytes(path)));
    }

    /// <summary>
    /// A listener on 127.0.0.1 answering each request with the body the route gives (JSON), or 404
    /// when it gives null.
    /// </summary>
    private sealed class LocalHttpServer : IDisposable
    {
        private readonly HttpListener _listener = new();
        public string BaseUrl { get; }
        public List<string> Requests { get; } = [];

        public LocalHttpServer(Func<HttpListenerRequest, string?> route)
        {
            BaseUrl = UnusedUrl();
            _listener.Prefixes.Add(BaseUrl);
            _listener.Start();
            // The accept loop runs on the thread pool until the listener stops.
            _ = Task.Run(async () =>
            {
                while (_listener.IsListening)
                {
                    HttpListenerContext context;
                    // GetContextAsync throws once Dispose closes the listener, and that ends the
                    // loop.
                    try { context = await _listener.GetContextAsync(); }
                    catch (Exception) { return; }
                    // RawUrl keeps the path and query as sent, so tests can check how the query
                    // was encoded.
                    lock (Requests) Requests.Add(context.Request.RawUrl!);
                    var body = route(context.Request);
                    // A null body gives 404 with an empty body. Any other body gives 200 with that
                    // text as UTF-8.
                    context.Response.StatusCode = body is null ? 404 : 200;
                    var bytes = Encoding.UTF8.GetBytes(body ?? string.Empty);
                    // The length is set before writing, and Close sends the completed response.
                    context.Response.ContentLength64 = bytes.Length;
                    await context.Response.OutputStream.WriteAsync(bytes);
                    context.Response.Close();
                }
            });
        }

        public static string UnusedUrl()
        {
            // Binding to port 0 lets the system pick a free port. The port is read and the probe
            // is stopped again, so the returned URL has no listener yet. The Downloader tests rely
            // on that for a source that never answers.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return $"http://127.0.0.1:{port}/";
        }

        /// <summary>
        /// Closing the listener also ends the accept loop started in the constructor.
        /// </summary>
        public void Dispose() => _listener.Close();
    }
}
