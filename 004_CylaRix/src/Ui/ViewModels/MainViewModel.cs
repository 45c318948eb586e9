/*
 * Main window view model that keeps the window header (version string and current page title) up
 * to date and decides the first page shown. Its services are resolved from the global Ioc
 * container as the instance is created, and a missing service throws InvalidOperationException.
 * The page title has two sources: CurrentPageChanged messages from the weak messenger, and
 * navigation events, where a headered target has its Header bound live, in upper case. When the
 * view is first shown, it reopens the project named in user settings if that project is still
 * available; otherwise it sends the user to project selection.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reactive.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.DependencyInjection;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using MvvmNavigation.Avalonia;
using MvvmNavigation.Avalonia.Abstractions;
using CylaRix.Events;
using CylaRix.Localization;
using CylaRix.Ui.ViewModels.Pages.Dp.MenuTop;
using BeltaBex.Services.ApplicationConfiguration;
using BeltaBex.Services.ProjectManager;
using BeltaBex.Services.UserApplicationSetting;
using ReactiveUI;

namespace CylaRix.Ui.ViewModels;

[RegisterViewModel(ServiceLifetime.Singleton)]
public partial class MainViewModel : ViewModelBase, INavigationHintsAware, INavigatingFromAware, INavigatedToAware
{
    /// <summary>
    /// Field and property initializers run before the constructor body, so every service below is
    /// already resolved when the constructor subscribes to NavManager.
    /// </summary>
    private readonly ILogger<MainViewModel> _myLogger =
        Ioc.Default.GetService<ILogger<MainViewModel>>()
        ?? throw new InvalidOperationException("ILogger service not found.");

    private IUserSettings UserSettings { get; } = Ioc.Default.GetService<IUserSettings>()
                                                  ?? throw new InvalidOperationException(
                                                      "User Settings service not found.");

    private IProjectManager ProjectManager { get; } = Ioc.Default.GetService<IProjectManager>()
                                                      ?? throw new InvalidOperationException(
                                                          "IProjectManager service not found.");


    private IAppConfiguration AppConfiguration { get; } = Ioc.Default.GetService<IAppConfiguration>()
                                                          ?? throw new InvalidOperationException(
                                                              "Configuration service not found.");

    private MvvmNavigationManager NavManager { get; } = Ioc.Default.GetService<MvvmNavigationManager>()
                                                        ?? throw new InvalidOperationException(
                                                            "Mvvm service not found.");

    private readonly SelectProjectViewModel _selectProjectViewModel = Ioc.Default.GetService<SelectProjectViewModel>()
                                                                      ?? throw new InvalidOperationException(
                                                                          "Select Project View ApplicationConfiguration service not found.");

    [ObservableProperty] private string _mainWindowsTitle = string.Empty;
    [ObservableProperty] private string _softwareVersion = string.Empty;
    [ObservableProperty] private string _currentPageTitle = string.Empty;
    /// <summary>
    /// Has no initializer; the constructor assigns it instead.
    /// </summary>
    [ObservableProperty] private string _userConnectedInfo;
    [ObservableProperty] private SidebarViewModel _sidebarContent = Ioc.Default.GetService<SidebarViewModel>()
                                                                     ?? throw new InvalidOperationException(
                                                                         "Side bar View ApplicationConfiguration service not found.");
    private IDisposable? _headerDisposable;

    public MainViewModel()
    {
        _userConnectedInfo = string.Empty;

        // Default title, kept until a page message or a headered navigation replaces it.
        CurrentPageTitle = locale.Text_DeclarationPrealable;

        // Any CurrentPageChanged message overwrites the title directly. A live Header binding can
        // overwrite it again later, so whichever update arrives last wins.
        WeakReferenceMessenger.Default.Register<CurrentPageChanged>(this, (_, theEvent) =>
        {
            CurrentPageTitle = theEvent.PageTitle;
        });

        NavManager.Navigated += NavManagerOnNavigated;
    }

    /// <summary>
    /// Event handler called when the View is loaded and ready for navigation interaction.
    /// </summary>
    public void OnNavigatedTo(object? arg = null)
    {
        _myLogger.LogInformation("Loading MainWindow View");
        // For example, AppTitle "App" with an empty AppVersion gives "App - IDE", and with
        // AppVersion "1.2" gives "App - 1.2".
        SoftwareVersion = string.IsNullOrEmpty(AppConfiguration.AppsConfig.AppVersion)
            ? $"{AppConfiguration.AppsConfig.AppTitle} - IDE"
            : $"{AppConfiguration.AppsConfig.AppTitle} - {AppConfiguration.AppsConfig.AppVersion}";

        UserConnectedInfo = "User Info";

        // Matches by exact name. When OpenedProject is null this could still match a project whose
        // Name is null, which is why the condition below also checks OpenedProject.
        var projectModel = ProjectManager.AvailableProjects.FirstOrDefault(model => model.Name == UserSettings.OpenedProject);

        // Opening is delegated to SelectProjectViewModel.OpenProject. Otherwise the selection page
        // is reached by navigating with its view model's name.
        if (UserSettings.OpenedProject != null && projectModel != null)
            _selectProjectViewModel.OpenProject(projectModel);
        else
            NavManager.Navigate(nameof(SelectProjectViewModel));
    }

    /// <summary>
    /// Event handler called right before the View starts the unloading process.
    /// </summary>
    public void OnNavigatingFrom()
    {
        _myLogger.LogInformation("Unloading MainWindow View");
    }

    private void NavManagerOnNavigated(object? sender, NavigationEventArgs e)
    {
        // Runs on every navigation so that the previous page's Header stops writing into
        // CurrentPageTitle, even when the new target has no header.
        _headerDisposable?.Dispose();

        if (e.ViewModel is IHeaderedViewModel headeredViewModel)
        {
            // WhenAnyValue emits the current Header at once and then each change. Each value is
            // upper-cased, and a null Header is passed through as null.
            _headerDisposable = headeredViewModel
                .WhenAnyValue(model => model.Header)
                .Select(s => s?.ToUpper())
                .BindTo(this, model => model.CurrentPageTitle);
        }
        else
        {
            // A target without a header falls back to the default title.
            CurrentPageTitle = locale.Text_DeclarationPrealable;
        }
    }
}
