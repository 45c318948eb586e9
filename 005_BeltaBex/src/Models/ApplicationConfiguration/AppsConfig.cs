/*
 * Application-wide settings: server and service URLs, settings and token file names, app identity
 * strings, map scale choices and tutorial links keyed by name, each defaulting to empty.
 */
namespace BeltaBex.Models.ApplicationConfiguration;
public class AppsConfig
{
    public List<string> StaticContentUrls { get; set; } = new();
    public List<string> AppUrlUpdateList { get; set; } = new();
    public string AppAuthenticationBaseUrl { get; set; } = string.Empty;
    /// <summary>
    /// Replaced by AppConfigurationModel.UpdateAppConfig with the application data folder joined
    /// with AppName.
    /// </summary>
    public string AppDataFolderPath { get; set; } = string.Empty;
    public string AppDataServerBaseUrl { get; set; } = string.Empty;
    public string AppName { get; set; } = string.Empty;
    public string AppTitle { get; set; } = string.Empty;
    public string AppUserSettingsFileName { get; set; } = string.Empty;
    public string AppUserTokenFileName { get; set; } = string.Empty;
    public string AppVersion { get; set; } = string.Empty;
    public string AppSplashImagePath { get; set; } = string.Empty;
    public string AppIconPath { get; set; } = string.Empty;
    public string AppLogUploadUrl { get; set; } = string.Empty;
    public string AppPublicIpUrl { get; set; } = string.Empty;
    /// <summary>
    /// Scales are kept as strings, not numbers.
    /// </summary>
    public List<string> MapScales { get; set; } = new();
    public Dictionary<string, string> TutorialUrls { get; set; } = new();
}
