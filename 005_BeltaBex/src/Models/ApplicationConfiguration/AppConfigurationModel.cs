/*
 * Root of the application configuration, with one object per settings section. After the sections
 * are filled, UpdateAppConfig must run so that AppsConfig.AppDataFolderPath points at a folder
 * named after AppName under the user's application data folder, created if it is absent.
 */
using BeltaBex.Services.ApplicationConfiguration;

namespace BeltaBex.Models.ApplicationConfiguration;

public class AppConfigurationModel : IAppConfiguration
{
    public LoggingConfig Logging { get; set; } = new();
    public AppsConfig AppsConfig { get; set; } = new();
    public DefaultUserSettings DefaultUserSettings { get; set; } = new();
    public GeoPortalSettings GeoPortalSettings { get; set; } = new();
    public GeoImageSettings GeoImageSettings { get; set; } = new();

    public void UpdateAppConfig()
    {
        UpdateApplicationDataFolderPath();
    }

    private void UpdateApplicationDataFolderPath()
    {
        var appDataFolderPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), this.AppsConfig.AppName);

        if (!Directory.Exists(appDataFolderPath))
        {
            Directory.CreateDirectory(appDataFolderPath);
        }

        // Overwrites any configured value, so this path always comes from AppName.
        this.AppsConfig.AppDataFolderPath = appDataFolderPath;
    }
}
