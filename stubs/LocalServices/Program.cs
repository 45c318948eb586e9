// LocalServices: a local stand-in for the HTTP servers CylaRix talks to, which cannot be had here.
// One small ASP.NET Core program bound to 127.0.0.1 (the address is set once, below); each endpoint
// does the plain work the program's requests need, on the data files beside this program
// (Content/: the files the downloader fetches; Data/: the geocoding data).
//   /static      static content (AppsConfig.StaticContentUrls, Downloader)
//   /updates     update server probe (AppsConfig.AppUrlUpdateList)
//   /geocodage   address, town and parcel search (GeoPortalSettings.GeoAddressSearchUrl, AddressLookup)
//   /wms         WMS map images (GeoImageSettings.GeoImageServerUrl, GeoImageService through GDAL)
//   /auth, /api  sign-in and data (AppsConfig.AppAuthenticationBaseUrl, AppDataServerBaseUrl)
//   /ip, /logs   public address seen by the server, log upload at exit (AppPublicIpUrl, AppLogUploadUrl)
using LocalServices;
using Microsoft.AspNetCore.StaticFiles;

const string serverAddress = "http://127.0.0.1:5080";

var app = WebApplication.CreateBuilder(args).Build();

var contentFolder = Path.Combine(AppContext.BaseDirectory, "Content");
var contentTypes = new FileExtensionContentTypeProvider();

// The downloader probes each base address and takes the fastest that answers 200.
app.MapGet("/static", () => Results.Text("CylaRix static content (local stand-in)"));
app.MapGet("/static/{file}", (string file) =>
{
    var path = Path.Combine(contentFolder, Path.GetFileName(file));
    if (!File.Exists(path)) return Results.NotFound();
    return Results.File(path, contentTypes.TryGetContentType(path, out var type) ? type : "application/octet-stream");
});

// The splash screen times this answer to pick an update server; there is no release feed here.
app.MapGet("/updates", () => Results.Text("CylaRix update server (local stand-in)"));

// The splash screen logs the address it is seen from (AppsConfig.AppPublicIpUrl).
app.MapGet("/ip", (HttpContext context) => Results.Text(context.Connection.RemoteIpAddress?.ToString() ?? "unknown"));

// At exit the program uploads its zipped logs (AppsConfig.AppLogUploadUrl), form field "file": kept in Logs/.
app.MapPost("/logs/FileUpload/UploadZipFile", async (HttpRequest request) =>
{
    var form = await request.ReadFormAsync();
    var file = form.Files["file"];
    if (file is null) return Results.BadRequest();
    var folder = Directory.CreateDirectory(Path.Combine(AppContext.BaseDirectory, "Logs")).FullName;
    await using var stream = File.Create(Path.Combine(folder, Path.GetFileName(file.FileName)));
    await file.CopyToAsync(stream);
    return Results.Ok();
}).DisableAntiforgery();

Geocoding.Map(app, Path.Combine(AppContext.BaseDirectory, "Data", "geocoding.json"));
MapImages.Map(app);
SignIn.Map(app);

app.Run(serverAddress);
