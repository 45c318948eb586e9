using BeltaBex.Http;
using BeltaBex.Models.ApplicationConfiguration;
using BeltaBex.Services;
using BeltaBex.Services.AddressLookup;
using BeltaBex.Services.ApplicationConfiguration;
using BeltaBex.Services.Downloader;
using BeltaBex.Services.PoolData;
using BeltaBex.Services.PdfProcessing;
using BeltaBex.Services.ProjectManager;
using BeltaBex.Services.LoginUser;
using BeltaBex.Services.UserApplicationSetting;
using BeltaBex.Services.UserToken;
using CommunityToolkit.Mvvm.DependencyInjection;
using Microsoft.Extensions.DependencyInjection;
using Refit;

namespace CylaRix.Tests;

/// <summary>
/// The one Ioc.Default container of the test run (the toolkit lets it be set once per process).
/// The 005 services read Ioc.Default in their field initialisers, so every test that touches them
/// calls TestServices.Ensure() first. Settings point at a temporary folder and at 127.0.0.1 only;
/// the shared user settings keep their projects under <see cref="ProjectsFolder"/>.
/// Add further registrations here rather than configuring Ioc.Default elsewhere.
/// </summary>
public static class TestServices
{
    public static string Root { get; } = Directory.CreateTempSubdirectory("cylarix-tests-").FullName;
    public static string ProjectsFolder { get; } = Directory.CreateDirectory(Path.Combine(Root, "projects")).FullName;

    public static AppConfigurationModel AppConfig { get; } = new()
    {
        AppsConfig = new AppsConfig
        {
            AppName = "CylaRixTests",
            AppDataFolderPath = Directory.CreateDirectory(Path.Combine(Root, "appdata")).FullName,
            AppUserSettingsFileName = "user-settings.json",
            AppUserTokenFileName = "user-token.json",
            StaticContentUrls = ["http://127.0.0.1:9/"],
            AppAuthenticationBaseUrl = LocalServices.BaseUrl + "/auth",
            AppDataServerBaseUrl = LocalServices.BaseUrl + "/api",
            MapScales = ["1/500", "1/1000"],
        },
        DefaultUserSettings = new DefaultUserSettings
        {
            UserLanguage = "fr-FR",
            UserMainMenuPosition = "Left",
            UserVersionSettings = "1",
        },
        GeoPortalSettings = new GeoPortalSettings { GeoAddressSearchUrl = "http://127.0.0.1:9" },
        GeoImageSettings = new GeoImageSettings
        {
            GeoImageCacheFolder = Path.Combine(Root, "geocache"),
            GeoImageDefaultCacheSize = "5",
        },
    };

    private static readonly Lazy<IServiceProvider> Provider = new(() =>
    {
        var services = new ServiceCollection();
        services.AddLogging();
        services.AddSingleton<IAppConfiguration>(AppConfig);
        services.AddSingleton<IUserSettings, UserSettingsJson>();
        services.AddSingleton<IProjectManager, ProjectManagerJson>();
        services.AddSingleton(new HttpClient());
        services.AddTransient<IAddressLookup, AddressLookup>();
        services.AddSingleton<IDownloader, Downloader>();
        services.AddSingleton<IPoolDataService, PoolDataService>();
        services.AddSingleton<EventAggregator>();

        // PDF export, as App.axaml.cs joins it.
        services.AddSingleton<IFileManager, FileManager>();
        services.AddSingleton<IPdfDocumentsCreator, PdfDocumentsCreator>();
        services.AddSingleton<IPdfFieldsCreator, PdfFieldsCreator>();
        services.AddSingleton<IPdfGenerator, PdfGenerator>();
        services.AddSingleton<IPdfHelper, PdfHelper>();
        services.AddSingleton<IPdfShapesManager, PdfShapesManager>();

        // Sign-in, as App.axaml.cs joins it.
        services.AddSingleton<IUserToken, UserToken>();
        services.AddRefitClient<ILoginUserService>()
            .ConfigureHttpClient(client => client.BaseAddress = new Uri(AppConfig.AppsConfig.AppAuthenticationBaseUrl));
        services.AddRefitClient<IRefreshTokenService>()
            .ConfigureHttpClient(client => client.BaseAddress = new Uri(AppConfig.AppsConfig.AppAuthenticationBaseUrl));
        services.AddTransient<AutoRefreshHttpMessageHandler>();
        services.AddRefitClient<IDataService>()
            .ConfigureHttpClient(client => client.BaseAddress = new Uri(AppConfig.AppsConfig.AppDataServerBaseUrl))
            .AddHttpMessageHandler<AutoRefreshHttpMessageHandler>();
        services.AddTransient<NavigationTests.HomePageViewModel>();
        services.AddTransient<NavigationTests.DetailPageViewModel>();

        // As App.axaml.cs does: ExcelDataReader asks for code page 1252.
        System.Text.Encoding.RegisterProvider(System.Text.CodePagesEncodingProvider.Instance);

        var provider = services.BuildServiceProvider();
        Ioc.Default.ConfigureServices(provider);
        provider.GetRequiredService<IUserSettings>().UserProjectHomeFolder = ProjectsFolder;
        return provider;
    });

    public static IServiceProvider Ensure() => Provider.Value;
}
