using BeltaBex.Models.ApplicationConfiguration;
using BeltaBex.Services.ApplicationConfiguration;
using BeltaBex.Services.UserApplicationSetting;
using Avalonia.Headless;
using CommunityToolkit.Mvvm.DependencyInjection;
using Microsoft.Extensions.DependencyInjection;

namespace CylaRix.Tests;

/// <summary>
/// The one Ioc.Default container of the test run (the toolkit lets it be set once per process):
/// the one the real App joins at its start (TestAppBuilder).
/// The 005 services read Ioc.Default in their field initialisers, so every test that touches them
/// calls TestServices.Ensure() first. Settings point at a temporary folder and at 127.0.0.1 only;
/// the shared user settings keep their projects under <see cref="ProjectsFolder"/>.
/// Never configure Ioc.Default elsewhere.
/// </summary>
public static class TestServices
{
    public static string Root { get; } = Directory.CreateTempSubdirectory("cylarix-tests-").FullName;
    public static string ProjectsFolder { get; } = Directory.CreateDirectory(Path.Combine(Root, "documents", "CylaRix", "project")).FullName;

    /// <summary>
    /// The App's own settings object (app-settings.json: 127.0.0.1 only), with the test defaults
    /// below; tests may change its fields.
    /// </summary>
    public static AppConfigurationModel AppConfig => (AppConfigurationModel)Ensure().GetRequiredService<IAppConfiguration>();

    private static readonly Lazy<IServiceProvider> Provider = new(() =>
    {
        var appConfig = (AppConfigurationModel)Ioc.Default.GetRequiredService<IAppConfiguration>();
        appConfig.DefaultUserSettings = new DefaultUserSettings
        {
            UserLanguage = "fr-FR",
            UserMainMenuPosition = "Left",
            UserVersionSettings = "1",
        };
        appConfig.GeoImageSettings.GeoImageDefaultCacheSize = "5";
        Ioc.Default.GetRequiredService<IUserSettings>().UserProjectHomeFolder = ProjectsFolder;
        return Ioc.Default;
    });

    /// <summary>
    /// The real App (TestAppBuilder) joins the services and configures Ioc.Default when the headless
    /// session starts it; a plain [Fact] waits here for that start (outside any lock, as the UI
    /// thread may be asking too).
    /// </summary>
    public static IServiceProvider Ensure()
    {
        if (!IsConfigured())
            HeadlessUnitTestSession.GetOrStartForAssembly(typeof(TestServices).Assembly)
                .Dispatch(() => { }, CancellationToken.None).GetAwaiter().GetResult();
        return Provider.Value;
    }

    private static bool IsConfigured()
    {
        try
        {
            return Ioc.Default.GetService<IAppConfiguration>() is not null;
        }
        catch (InvalidOperationException)
        {
            return false;
        }
    }
}
