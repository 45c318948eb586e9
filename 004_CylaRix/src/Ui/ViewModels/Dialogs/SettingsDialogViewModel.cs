using System;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Platform.Storage;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.DependencyInjection;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using BeltaBex.Services.UserApplicationSetting;

namespace CylaRix.Ui.ViewModels.Dialogs;

/// <summary>
/// Edits the user settings: language, main menu position and project home folder. Each change is
/// written to the user settings file at once.
/// </summary>
[RegisterViewModel(ServiceLifetime.Transient)]
public partial class SettingsDialogViewModel : ViewModelBase
{
    private readonly ILogger<SettingsDialogViewModel> _myLogger =
        Ioc.Default.GetService<ILogger<SettingsDialogViewModel>>()
        ?? throw new InvalidOperationException("ILogger service not found.");

    private IUserSettings UserSettings { get; } = Ioc.Default.GetService<IUserSettings>()
                                                  ?? throw new InvalidOperationException("User Settings service not found.");

    /// <summary>
    /// The tags of the view's combo box items, in their order.
    /// </summary>
    private static readonly string[] Languages = ["French", "English"];
    private static readonly string[] MenuPositions = ["Left", "LeftCompact", "Top"];

    public event EventHandler? SettingsDialogCloseRequest;

    [ObservableProperty] private int _settings_Menu_Language;
    [ObservableProperty] private object? _settings_Menu_Language_Item;
    [ObservableProperty] private int _settings_Menu_VisibilityPosition;
    [ObservableProperty] private object? _settings_Menu_VisibilityPosition_Item;
    [ObservableProperty] private string _homeDir = string.Empty;

    public void OnSettingsDialogViewModelLoaded()
    {
        _myLogger.LogInformation("Loaded Settings Dialog View");

        // An unknown or empty stored value selects the first item.
        Settings_Menu_Language = Math.Max(0, Array.IndexOf(Languages, UserSettings.UserLanguage));
        Settings_Menu_VisibilityPosition = Math.Max(0, Array.IndexOf(MenuPositions, UserSettings.UserMainMenuPosition));
        HomeDir = UserSettings.UserProjectHomeFolder;
    }

    public void OnSettingsDialogViewModelUnloaded()
    {
        _myLogger.LogInformation("Unloaded Settings Dialog View");
    }

    partial void OnSettings_Menu_Language_ItemChanged(object? value)
    {
        if ((value as ComboBoxItem)?.Tag is not string language || language == UserSettings.UserLanguage) return;

        UserSettings.UserLanguage = language;
        UserSettings.NotifyUserSettingsStateChanged();
    }

    partial void OnSettings_Menu_VisibilityPosition_ItemChanged(object? value)
    {
        if ((value as ComboBoxItem)?.Tag is not string position || position == UserSettings.UserMainMenuPosition) return;

        UserSettings.UserMainMenuPosition = position;
        UserSettings.NotifyUserSettingsStateChanged();
    }

    partial void OnHomeDirChanged(string value)
    {
        if (string.IsNullOrEmpty(value) || value == UserSettings.UserProjectHomeFolder) return;

        UserSettings.UserProjectHomeFolder = value;
        UserSettings.NotifyUserSettingsStateChanged();
        _myLogger.LogInformation("Project home folder: {HomeDir}", value);
    }

    /// <summary>
    /// Lets the user pick the project home folder; cancelling keeps the current one.
    /// </summary>
    [RelayCommand]
    private async Task SetHomeDir()
    {
        if (Avalonia.Application.Current?.ApplicationLifetime is not IClassicDesktopStyleApplicationLifetime { MainWindow: { } mainWindow })
            return;

        var folders = await mainWindow.StorageProvider.OpenFolderPickerAsync(new FolderPickerOpenOptions
        {
            AllowMultiple = false,
            SuggestedStartLocation = await mainWindow.StorageProvider.TryGetFolderFromPathAsync(HomeDir)
        });

        var path = folders.FirstOrDefault()?.TryGetLocalPath();
        if (!string.IsNullOrEmpty(path))
            HomeDir = path;
    }

    /// <summary>
    /// Opens the project home folder in the system file browser.
    /// </summary>
    [RelayCommand]
    private void OpenHomeDir()
    {
        if (string.IsNullOrEmpty(HomeDir))
        {
            _myLogger.LogWarning("Cannot open explorer. No home project folder defined.");
            return;
        }

        Process.Start(new ProcessStartInfo
        {
            FileName = HomeDir,
            UseShellExecute = true
        });
    }

    [RelayCommand]
    private void CloseSettingsDialogView()
    {
        SettingsDialogCloseRequest?.Invoke(this, EventArgs.Empty);
    }
}
