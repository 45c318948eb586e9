using BeltaBex.Models.ApplicationConfiguration;

namespace BeltaBex.Services.ApplicationConfiguration;

/// <summary>
/// The application settings read from app-settings.json at start, one section per property.
/// </summary>
public interface IAppConfiguration
{
    LoggingConfig Logging { get; set; }
    AppsConfig AppsConfig { get; set; }
    DefaultUserSettings DefaultUserSettings { get; set; }
    GeoPortalSettings GeoPortalSettings { get; set; }
    GeoImageSettings GeoImageSettings { get; set; }
}
