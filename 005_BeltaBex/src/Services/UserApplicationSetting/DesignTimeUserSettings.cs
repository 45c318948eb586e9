/*
 * Fixed, inert IUserSettings for design-time use. The constructor derives the three folder and
 * file paths from the Documents folder and the app configuration; every other setting starts
 * empty, zero or new, and the notify, load and dispose members do nothing.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using DynamicData.Binding;
using BeltaBex.Models.FirstPage;
using BeltaBex.Models.ProjectManager;
using BeltaBex.Services.ApplicationConfiguration;

namespace BeltaBex.Services.UserApplicationSetting;

public class DesignTimeUserSettings : IUserSettings, IDisposable
{
    public DesignTimeUserSettings(IAppConfiguration appConfiguration)
    {
        UserDocumentHomeFolder = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);

        // Example: with AppName "X" this is <Documents>/X/project; nothing here creates the
        // folder.
        UserProjectHomeFolder = Path.Combine(UserDocumentHomeFolder,
            appConfiguration.AppsConfig.AppName,
            "project");

        // Path.Combine discards the data folder if the file name is itself rooted.
        UserSettingsFile = Path.Combine(
            appConfiguration.AppsConfig.AppDataFolderPath,
            appConfiguration.AppsConfig.AppUserSettingsFileName);
    }

    public string UserLanguage { get; set; } = string.Empty;

    public bool IsUserIsLogged { get; set; }

    public string UserMainMenuPosition { get; set; } = string.Empty;

    public string UserName { get; set; } = string.Empty;

    public string UserTokenSettingsFile { get; set; } = string.Empty;

    public string UserVersionSettings { get; set; } = string.Empty;

    /// <summary>
    /// Left null, unlike the other strings, since nothing sets it.
    /// </summary>
    public string OpenedProject { get; set; }

    public string UserDocumentHomeFolder { get; set; }

    public string UserProjectHomeFolder { get; set; }

    public string UserSettingsFile { get; set; }

    public ObservableCollection<ProjectModel> UserProjectList { get; set; } = new ObservableCollectionExtended<ProjectModel>();

    public FirstPageModel FirstPage { get; set; } = new();

    public int UserGeoImageCacheSize { get; set; }

    public void NotifyUserSettingsStateChanged()
    {
    }

    /// <summary>
    /// Completes at once and reads nothing from UserSettingsFile.
    /// </summary>
    public Task LoadSettingsAsync()
    {
        return Task.CompletedTask;
    }

    public void Dispose()
    {
    }
}
