using System;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Threading.Tasks;
using Avalonia.Controls;
using CommunityToolkit.Mvvm.DependencyInjection;
using Microsoft.Extensions.Logging;
using BeltaBex.Models.FirstPage;
using BeltaBex.Models.ProjectManager;
using BeltaBex.Models.UserSetting;
using BeltaBex.Services.ApplicationConfiguration;
using BeltaBex.Tools;

namespace BeltaBex.Services.UserApplicationSetting;

/// <summary>
/// Manages user-specific settings, including reading from and writing to a JSON configuration file.
/// </summary>
[SuppressMessage("ReSharper", "UnassignedGetOnlyAutoProperty")]
public class UserSettingsJson : IUserSettings,IDisposable
{
    /// <summary>
    /// Raised through NotifyUserSettingsStateChanged; the constructor subscribes
    /// SaveUserSettingsWrapper, so every notification writes the whole model to disk synchronously
    /// until Dispose unsubscribes it.
    /// </summary>
    private event Action? OnUserSettingsChange;
    private void NotifyUserSettingsStateChanged() => OnUserSettingsChange?.Invoke();
    void IUserSettings.NotifyUserSettingsStateChanged() => NotifyUserSettingsStateChanged();

    
    
    // IUserSettings interface implementation
    public bool IsUserIsLogged
    { 
        // Every property forwards to _userSettingsModel, so when LoadUserSettingsAsync replaces
        // that model, all values switch to the loaded file at once, except the settings and
        // token file paths.
        get => _userSettingsModel.IsUserIsLogged;
        set => _userSettingsModel.IsUserIsLogged = value;
    }
    public string? OpenedProject
    {
        get => _userSettingsModel.OpenedProject;
        set => _userSettingsModel.OpenedProject = value;
    }
    public string? UserSettingsFile
    {
        get => _userSettingsModel.SettingsFile;
        set => _userSettingsModel.SettingsFile = value;
    }
    public string? UserTokenSettingsFile
    {
        get => _userSettingsModel.TokenSettingsFile;
        set => _userSettingsModel.TokenSettingsFile = value;
    }
    public string? UserDocumentHomeFolder
    {
        get => _userSettingsModel.DocumentHomeFolder;
        set => _userSettingsModel.DocumentHomeFolder = value;
    }
    public string? UserLanguage
    {
        get => _userSettingsModel.Language;
        set => _userSettingsModel.Language = value;
    }
    public string? UserMainMenuPosition 
    {
        get => _userSettingsModel.MainMenuPosition;
        set => _userSettingsModel.MainMenuPosition = value;
    }
    public string? UserName
    {
        get => _userSettingsModel.UserName;
        set => _userSettingsModel.UserName = value;
    }
    public string UserProjectHomeFolder
    {
        get => _userSettingsModel.ProjectHomeFolder;
        set => _userSettingsModel.ProjectHomeFolder = value;
    }
    public string? UserVersionSettings
    {
        get => _userSettingsModel.VersionSettings;
        set => _userSettingsModel.VersionSettings = value;
    }
    public ObservableCollection<ProjectModel> UserProjectList
    {
        get => _userSettingsModel.ProjectList;
        set => _userSettingsModel.ProjectList = value;
    }
    public FirstPageModel? FirstPage
    {
        get => _userSettingsModel.FirstPage;
        set => _userSettingsModel.FirstPage = value;
    }
    public int UserGeoImageCacheSize
    {
        get => _userSettingsModel.GeoImageCacheSize;
        set => _userSettingsModel.GeoImageCacheSize = value;
    }
    
    private readonly IAppConfiguration _appConfiguration = Ioc.Default.GetRequiredService<IAppConfiguration>();
    /// <summary>
    /// Starts empty; callers see default or null values until LoadSettingsAsync runs outside design
    /// mode, because the constructor only loads in design mode.
    /// </summary>
    private UserSettingsModel _userSettingsModel = new();
    private static readonly ILogger<UserSettingsJson> MyLogger = Ioc.Default.GetRequiredService<ILogger<UserSettingsJson>>();

    /// <summary>
    /// Initializes a new instance of the <see cref="UserSettingsJson"/> class.
    /// </summary>
    public UserSettingsJson()
    {
        // Paths are set before any load or save; if either config value is empty the path stays
        // null, and File.Exists(null) is false, so loading falls back to defaults.
        UpdateUserSettingsFile();
        UpdateTokenSettingsFile();

        if (Design.IsDesignMode)
        {
            // Not awaited: the designer gets whatever state exists when the constructor returns,
            // and a missing file triggers a synchronous default creation and save here.
            LoadSettingsAsync();
        }
        
        // Subscribed last, so the path setup and design-time load above never trigger a save
        // through the event.
        OnUserSettingsChange += SaveUserSettingsWrapper;
    }
    
    public void Dispose()
    {
        OnUserSettingsChange -= SaveUserSettingsWrapper;
    }
    
    /// <summary>
    /// Updates the file path for the user settings file based on the application configuration.
    /// </summary>
    /// <seealso cref="IAppConfiguration"/>
    private void UpdateUserSettingsFile()
    {
        
        if (string.IsNullOrEmpty(_appConfiguration.AppsConfig.AppDataFolderPath) ||
            string.IsNullOrEmpty(_appConfiguration.AppsConfig.AppUserSettingsFileName))
        {
            MyLogger.LogWarning("Unable to set User settings file");
            return;
        }
        UserSettingsFile = Path.Combine(_appConfiguration.AppsConfig.AppDataFolderPath, _appConfiguration.AppsConfig.AppUserSettingsFileName);
        MyLogger.LogInformation("User settings file: {file}", UserSettingsFile);

    }
    
    /// <summary>
    /// Updates the file path for the user token settings file.
    /// </summary>
    /// <seealso cref="IAppConfiguration"/>
    private void UpdateTokenSettingsFile()
    {
        
        if (string.IsNullOrEmpty(_appConfiguration.AppsConfig.AppDataFolderPath) ||
            string.IsNullOrEmpty(_appConfiguration.AppsConfig.AppUserTokenFileName))
        {
            MyLogger.LogWarning("Unable to set Token settings file");
            return;
        }
        UserTokenSettingsFile = Path.Combine(_appConfiguration.AppsConfig.AppDataFolderPath, _appConfiguration.AppsConfig.AppUserTokenFileName);
        MyLogger.LogInformation("User token file: {file}", UserTokenSettingsFile);

    }
    
    /// <summary>
    /// Creates default user settings and initializes the user settings model with default values.
    /// </summary>
    /// <seealso cref="SaveUserSettingsAsync"/>
    private void CreateDefaultUserSettings()
    {
        MyLogger.LogWarning("Creating new User Settings");
        UserDocumentHomeFolder = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
        UserProjectHomeFolder = Path.Combine(UserDocumentHomeFolder, _appConfiguration.AppsConfig.AppName, "project");
        // int.Parse throws on a null, empty or non-numeric configured size, aborting default
        // creation before anything is saved.
        UserGeoImageCacheSize = int.Parse(_appConfiguration.GeoImageSettings.GeoImageDefaultCacheSize);

        // Copies a default from DefaultUserSettings only for settings still null or empty and only
        // when a property of the same name (UserLanguage...) exists there; the three values set
        // above are never overwritten.
        foreach (var property in GetType().GetProperties())
        {
            // Value-type properties such as ints and bools are never null, so they keep their
            // current values and never take configured defaults.
            if (property.GetValue(this) is not (null or "")) continue;

            var configProperty = _appConfiguration.DefaultUserSettings.GetType().GetProperty(property.Name);
            if (configProperty is null) continue;

            var value = configProperty.GetValue(_appConfiguration.DefaultUserSettings); 
            
            if (value != null)
            {
                property.SetValue(this, value);
            }
        }
        
        // Persists the defaults immediately so the next start finds the file and loads it instead
        // of rebuilding defaults.
        SaveUserSettingsWrapper();
    }
    
    /// <summary>
    /// Asynchronously loads the user settings from the configured file. 
    /// If the file does not exist, default settings are created.
    /// </summary>
    /// <returns>A task that represents the asynchronous load operation.</returns>
    /// <seealso cref="Task"/>
    public async Task LoadSettingsAsync()
    {
        if (!File.Exists(UserSettingsFile))
        {
            CreateDefaultUserSettings();
            return;
        }

        // A file that exists but deserializes to null also falls back to defaults, which then
        // overwrite it.
        await LoadUserSettingsAsync();
    }

    private async Task LoadUserSettingsAsync()
    {
        var jsonOp = new JsonOperations();
        var loadedSettings = await jsonOp.LoadJsonToClass<UserSettingsModel>(UserSettingsFile);

        if (loadedSettings is null)
        {
            CreateDefaultUserSettings();
            return;
        }

        MyLogger.LogInformation("Loading User settings");
        // Replaces the whole model but keeps SettingsFile and TokenSettingsFile as computed in the
        // constructor, not as stored in the JSON.
        loadedSettings.SettingsFile = UserSettingsFile;
        loadedSettings.TokenSettingsFile = UserTokenSettingsFile;
        _userSettingsModel = loadedSettings;
    }

    /// <summary>
    /// Saves the user settings to a JSON file. Blocks the current thread
    /// until the save operation completes.
    /// </summary>
    private void SaveUserSettingsWrapper()
    {
        MyLogger.LogInformation("Saving User settings");
        // Runs the save on the thread pool and blocks until it finishes, so callers, including UI
        // event handlers, wait for the disk write; any exception surfaces as an
        // AggregateException.
        Task.Run(async () => await SaveUserSettingsAsync()).Wait();
    }
    
    /// <summary>
    /// Asynchronously saves the user settings to a JSON file.
    /// </summary>
    /// <returns>A task that represents the asynchronous save operation.</returns>
    /// <remarks>
    /// This method uses <see cref="JsonOperations.SaveClassToJsonFileAsync{T}(T, string)"/> to serialize
    /// and save the user settings model in JSON format to the file specified by <see cref="UserSettingsFile"/>.
    /// </remarks>
    private async Task SaveUserSettingsAsync()
    {
        var jsonFile = new JsonOperations();
        await jsonFile.SaveClassToJsonFileAsync(_userSettingsModel, UserSettingsFile);
    }
}
