/*
 * Holds the user's application settings: login state, home folders, language, menu position,
 * settings file paths, the project list and a first-page model, plus an int cache size for geo
 * images. It is disposable and loads asynchronously through LoadSettingsAsync.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using BeltaBex.Models.FirstPage;
using BeltaBex.Models.ProjectManager;

namespace BeltaBex.Services.UserApplicationSetting
{
    public interface IUserSettings : IDisposable
    {
        bool IsUserIsLogged { get; set; }
        string OpenedProject { get; set; }
        string UserDocumentHomeFolder { get; set; }
        string UserLanguage { get; set; }
        string UserMainMenuPosition { get; set; }
        string UserName { get; set; }
        string UserProjectHomeFolder { get; set; }
        string UserSettingsFile { get; set; }
        string UserTokenSettingsFile { get; set; }
        string UserVersionSettings { get; set; }
        /// <summary>
        /// An ObservableCollection, so bound views see projects being added or removed.
        /// </summary>
        ObservableCollection<ProjectModel> UserProjectList { get; set; }
        FirstPageModel FirstPage { get; set; }

        int UserGeoImageCacheSize { get; set; }


        void NotifyUserSettingsStateChanged();

        Task LoadSettingsAsync();
    }
}
