/*
 * Plain settings record for the signed-in user, the UI layout, folders, the project list, the
 * first page and the image cache. Strings default to empty except OpenedProject, which starts
 * null. The collections and the first-page model start as new instances, and GeoImageCacheSize
 * defaults to 1.
 */
using System.Collections.ObjectModel;
using BeltaBex.Models.FirstPage;
using BeltaBex.Models.ProjectManager;

namespace BeltaBex.Models.UserSetting;

public class UserSettingsModel
{
    public string TokenSettingsFile { get; set; } = string.Empty;
    public bool IsUserIsLogged { get; set; }
    public string Language { get; set; } = string.Empty;
    public string MainMenuPosition { get; set; } = string.Empty;
    public string SettingsFile { get; set; } = string.Empty;
    public string UserName { get; set; } = string.Empty;
    public string DocumentHomeFolder { get; set; } = string.Empty;
    public string ProjectHomeFolder { get; set; } = string.Empty;
    public ObservableCollection<ProjectModel> ProjectList { get; set; } = new();
    public string OpenedProject { get; set; }
    public string VersionSettings { get; set; } = string.Empty;
    public FirstPageModel FirstPage { get; set; } = new();

    public int GeoImageCacheSize { get; set; } = 1;
}
