/*
 * Sidebar view model that turns button keys into navigation, project closing, opening the project
 * folder in the shell, exit requests, or a PDF export dialog. It also mirrors the current project
 * from ProjectManager events: the project name, the per-view completion statuses, and a thumbnail.
 * The thumbnail comes from the first LorveRelImage entry whose CurrentView is "DP6", with a
 * bundled default image as fallback. Every replaced thumbnail bitmap is disposed. CurrentView
 * records the last selected key, but only for keys that switch views.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Media.Imaging;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.DependencyInjection;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using MvvmNavigation.Avalonia;
using MvvmNavigation.Avalonia.Abstractions;
using CylaRix.Events;
using CylaRix.Ui.ViewModels.Pages.Dp.Menu;
using CylaRix.Ui.ViewModels.Pages.Dp.MenuTop;
using BeltaBex.Helpers;
using BeltaBex.Models.LorveRelImage;
using BeltaBex.Services.ProjectManager;

namespace CylaRix.Ui.ViewModels;

[RegisterViewModel(ServiceLifetime.Singleton)]
public partial class SidebarViewModel : ViewModelBase, INavigationHintsAware, INavigatingFromAware, INavigatedToAware
{
    /// <summary>
    /// Raised only by the "CLOSE" key; this class does not exit by itself, so subscribers decide
    /// what exiting means.
    /// </summary>
    public event EventHandler? ExitRequested;
    private MvvmNavigationManager NavManager { get; } = Ioc.Default.GetService<MvvmNavigationManager>()
                                                        ?? throw new InvalidOperationException(
                                                            "Navigation Manager service not found.");

    private readonly ILogger<SidebarViewModel> _myLogger =
        Ioc.Default.GetService<ILogger<SidebarViewModel>>()
        ?? throw new InvalidOperationException("ILogger service not found.");

    private IProjectManager ProjectManager { get; } = Ioc.Default.GetService<IProjectManager>()
                                                      ?? throw new InvalidOperationException(
                                                          "IProjectManager service not found.");

    /// <summary>
    /// Resolved without a missing-service check. It is used only by CloseProject, to stop geo image
    /// loading.
    /// </summary>
    private readonly GeoLocationSearchProjectViewModel _geoLocationSearchProjectViewModel = Ioc.Default.GetService<GeoLocationSearchProjectViewModel>()!;

    [ObservableProperty] private string? _headerProjectName;
    [ObservableProperty] private object? _dpMenuItems;
    [ObservableProperty] private bool _isSideBarButtonVisible;
    [ObservableProperty] private Bitmap? _projectThumbnail;
    /// <summary>
    /// The generated setter calls this only after the value actually changes, so the previous
    /// bitmap is freed on each replacement. Assigning the same instance again does not reach this
    /// method, because the setter skips equal values.
    /// </summary>
    partial void OnProjectThumbnailChanged(Bitmap? oldValue, Bitmap? newValue) => oldValue?.Dispose();
    [ObservableProperty] private IDictionary<string, bool>? _completedViewStatuses;
    /// <summary>
    /// Has no initializer; the constructor sets it to "DP".
    /// </summary>
    [ObservableProperty] private string _currentView;

    public SidebarViewModel()
    {
        // In the designer the buttons are shown for preview. At runtime they start hidden, because
        // the field defaults to false.
        if (Design.IsDesignMode)
            IsSideBarButtonVisible = true;

        // Both subscriptions are made here because the instance is registered as a singleton.
        // ProjectChanged also reruns the state handler so the thumbnail follows the new project.
        ProjectManager.ProjectChanged += ProjectManagerOnProjectChanged;
        ProjectManager.ProjectStateChanged += ProjectManagerOnProjectStateChanged;
        CurrentView = "DP";
    }

    /// <summary>
    /// Generates SelectSideBarButtonCommand, which takes the key as a string. Keys must match the
    /// case labels exactly, including case.
    /// </summary>
    [RelayCommand]
    private void SelectSideBarButton(string value)
    {
        this._myLogger.LogInformation("Sidebar Button Selected: {value}", value);

        // Navigating keys call Navigate first and then set CurrentView. "DP" sets CurrentView
        // before closing the project. EXPLORER, CLOSE and ExportPdf leave CurrentView unchanged,
        // and unknown keys are only logged.
        switch (value)
        {
            case "DP":
                CurrentView = value;
                this.CloseProject();
                break;
            case "Declarant":
                this.NavManager.Navigate(nameof(DeclarantViewModel));
                this.CurrentView = value;
                break;
            case "Project":
                this.NavManager.Navigate(nameof(GeoLocationSearchProjectViewModel));
                this.CurrentView = value;
                break;
            case "JoinPiece":
                this.NavManager.Navigate(nameof(DpMenuTopViewModel));
                this.CurrentView = value;
                break;
            case "Notice":
                this.NavManager.Navigate(nameof(DescriptiveNoticeViewModel));
                CurrentView = value;
                break;
            case "FirstPage":
                this.NavManager.Navigate(nameof(FirstPageViewModel));
                CurrentView = value;
                break;
            case "CERFA":
                // Goes to the same view model as "JoinPiece"; the "ExportPDF" argument is what
                // tells the two apart.
                this.NavManager.Navigate(nameof(DpMenuTopViewModel), "ExportPDF");
                CurrentView = value;
                break;
            case "EXPLORER":
                OpenProjectExplorer();
                break;
            case "CLOSE":
                this.OnExitRequested();
                break;
            case "ExportPdf":
                // Queued on the UI thread and not awaited, so the command returns at once. The
                // dialog opens only under a desktop lifetime that has a main window.
                Dispatcher.UIThread.InvokeAsync(() =>
                {
                    if (Avalonia.Application.Current?.ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
                    {
                        var dialog = new Ui.Views.Pages.Dp.Dialog.PdfExportDialogView();
                        if (desktop.MainWindow != null)
                            dialog.ShowDialog(desktop.MainWindow);
                    }
                });
                break;
            default:
                _myLogger.LogWarning("Unknown Sidebar View Item: {value}", value);
                break;
        }
    }

    /// <summary>
    /// Event handler called when the View is loaded and ready for navigation interaction.
    /// </summary>
    public void OnNavigatedTo(object? arg = null)
    {
        _myLogger.LogInformation("Loaded Sidebar View ApplicationConfiguration");

        // Each time the sidebar is navigated to, the thumbnail is reset to the default, and the
        // change handler disposes the previous bitmap.
        ProjectThumbnail = ImageHelper.LoadBitmapFromResource("avares://CylaRix/Assets/Img/DefaultThumbnail.jpg");
    }

    private void OpenProjectExplorer()
    {
        // Requires a current project with a non-empty FolderPath. UseShellExecute lets the
        // operating system open the folder with its default handler.
        if (!string.IsNullOrEmpty(ProjectManager.CurrentProject?.FolderPath))
        {
            _myLogger.LogInformation("Opening Explorer at {Folder}", ProjectManager.CurrentProject.FolderPath);

            Process.Start(new ProcessStartInfo
            {
                FileName = ProjectManager.CurrentProject.FolderPath,
                UseShellExecute = true,
            });
        }
        else
        {
            _myLogger.LogWarning("Cannot open explorer. No home project folder defined.");
        }
    }

    /// <summary>
    /// Order matters: geo image loading is stopped before the project is cleared. The refresh task
    /// is not awaited, so the sidebar reset and navigation go ahead while the list is still
    /// reloading.
    /// </summary>
    private void CloseProject()
    {
        _myLogger.LogInformation("Closing Project : {Name}", ProjectManager.CurrentProject?.Name);
        _geoLocationSearchProjectViewModel.StopLoadingGeoImage();
        ProjectManager.ClearCurrentProject();
        ProjectManager.RefreshAvailableProjectsAsync();
        HeaderProjectName = null;
        IsSideBarButtonVisible = false;

        this.NavManager.Navigate(nameof(SelectProjectViewModel));
    }

    /// <summary>
    /// Event handler called right before the View starts the unloading process.
    /// </summary>
    public void OnNavigatedFrom()
    {
        _myLogger.LogInformation("Unloaded Sidebar View");
    }

    /// <summary>
    /// Triggers the <see cref="ExitRequested"/> event.
    /// </summary>
    private void OnExitRequested()
    {
        ExitRequested?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Name and statuses become null when no project is current. The state handler is then reused
    /// to refresh the thumbnail.
    /// </summary>
    private void ProjectManagerOnProjectChanged(object? sender, EventArgs e)
    {
        HeaderProjectName = ProjectManager.CurrentProject?.Name;
        CompletedViewStatuses = ProjectManager.CurrentProject?.CompletedViewStatuses;

        ProjectManagerOnProjectStateChanged(sender, e);
    }

    private void ProjectManagerOnProjectStateChanged(object? sender, EventArgs e)
    {
        // The property pattern also rejects null entries. If there is no current project, the
        // result is null and the default image is used.
        var rentaRaImageDto = ProjectManager.CurrentProject?.LorveRelImageList.FirstOrDefault(dto => dto is { CurrentView: "DP6" });

        if (rentaRaImageDto is not null)
        {
            try
            {
                // On success this returns early, skipping the default. If the file fails to load,
                // the error is logged and the default image is loaded instead.
                ProjectThumbnail = new Bitmap(rentaRaImageDto.ImageFilePath);
                return; // Return early to avoid further execution
            }
            catch (Exception ex)
            {
                _myLogger.LogError(ex, "Failed to load project image");
            }
        }

        ProjectThumbnail = ImageHelper.LoadBitmapFromResource("avares://CylaRix/Assets/Img/DefaultThumbnail.jpg");
    }
}
