/*
 * Lets the user open, delete or create a project. A single command takes an action string and
 * routes it. The project list is read live from the project manager each time it is accessed.
 * Opening and creating both change the project manager's state first, then on the UI thread show
 * the sidebar button, set the sidebar's view to "Declarant" and navigate to the Declarant page.
 * The new-name field is cleared each time this page is navigated to.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.DependencyInjection;
using CommunityToolkit.Mvvm.Input;
using MvvmNavigation.Avalonia;
using MvvmNavigation.Avalonia.Abstractions;
using BeltaBex.Models.ProjectManager;
using BeltaBex.Helpers;
using CylaRix.Localization;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Extensions.Logging;
using BeltaBex.Services.ProjectManager;
using BeltaBex.Services.UserApplicationSetting;
using Avalonia.Threading;
using Microsoft.Extensions.DependencyInjection;
using Avalonia.Data;

namespace CylaRix.Ui.ViewModels.Pages.Dp.MenuTop;

[RegisterViewModel(ServiceLifetime.Singleton)]
public partial class SelectProjectViewModel : ViewModelBase, INavigationHintsAware, INavigatingFromAware, INavigatedToAware
{
    //-----------------------
    // Props

    public IReadOnlyList<ProjectModel> Projects => ProjectManager.AvailableProjects;

    /// <summary>
    /// Set from the view; the change hook below logs each non-null selection.
    /// </summary>
    [ObservableProperty] private ProjectModel? _selectedProject;

    [ObservableProperty] private string _newProjectName = string.Empty;


    //-----------------------
    // Services
    private readonly MvvmNavigationManager _navManager = Ioc.Default.GetService<MvvmNavigationManager>()
                                                         ?? throw new InvalidOperationException("Mvvm service not found.");

    private readonly ILogger<SelectProjectViewModel> _myLogger = Ioc.Default.GetService<ILogger<SelectProjectViewModel>>()
                                                                 ?? throw new InvalidOperationException("ILogger service not found.");

    private IProjectManager ProjectManager { get; } = Ioc.Default.GetService<IProjectManager>()
                                                      ?? throw new InvalidOperationException("IProjectManager service not found.");

    private MvvmNavigationManager NavManager { get; } = Ioc.Default.GetService<MvvmNavigationManager>()
                                                        ?? throw new InvalidOperationException("Navigation Manager service not found.");

    private IUserSettings UserSettings { get; } = Ioc.Default.GetService<IUserSettings>()
                                                  ?? throw new InvalidOperationException("User Settings service not found.");

    /// <summary>
    /// Unlike the other services, this one has no null check, so a missing registration only shows
    /// up when opening or creating a project touches the sidebar.
    /// </summary>
    private readonly SidebarViewModel _sidebarViewModel = Ioc.Default.GetService<SidebarViewModel>();


    //-----------------------
    // Commands
    [RelayCommand]
    private void SelectProject(string value)
    {
        // A null or empty action returns silently, while an unknown action is logged as a warning
        // below.
        if (string.IsNullOrEmpty(value)) return;

        // Action strings are matched exactly and are case-sensitive, so "open" falls through to
        // the default branch.
        switch (value)
        {
            case ("DELETE"):

                // Delete needs a selected project with a non-empty name; otherwise nothing happens
                // and no message is shown.
                if (SelectedProject is null || string.IsNullOrEmpty(SelectedProject.Name))
                {
                    return;
                }

                DeleteProject(SelectedProject);
                break;

            case ("OPEN"):

                // Open uses the same guard as delete.
                if (SelectedProject is null || string.IsNullOrEmpty(SelectedProject.Name))
                {
                    return;
                }

                OpenProject(SelectedProject);

                break;

            case ("CREATE"):
                // A name that is null, empty or only spaces is refused.
                if (string.IsNullOrWhiteSpace(NewProjectName))
                {
                    // A localized string that is null is replaced by an empty string, so the
                    // notification still appears.
                    NotificationHelper.ShowNotification(locale.Word_Project ?? "",
                                                        locale.Text_ProjectNameEmpty ?? "");
                    return;
                }

                // The comparison is exact and case-sensitive against the available projects, so
                // "Demo" and "demo" count as two different names.
                if (ProjectManager.AvailableProjects.Any(x => x.Name == NewProjectName))
                {
                    NotificationHelper.ShowNotification(locale.Word_Project ?? "",
                                                        "Project Existant");
                    return;
                }

                // The check is run on the unchanged value, so a name with leading or trailing
                // spaces is passed on as it is.
                CreateNewProject(NewProjectName);

                break;


            default:
                // This also catches near-misses such as lowercase actions.
                _myLogger.LogWarning("Unknown Select Project Action: {value}", value);

                break;
        }
    }


    //-----------------------

    private void DeleteProject(ProjectModel project)
    {
        ProjectManager.DeleteProject(project);
    }

    /// <summary>
    /// Because this is async void, callers cannot await it; it returns at the first await, before
    /// navigation has finished.
    /// </summary>
    public async void OpenProject(ProjectModel project)
    {
        // The project is selected before the UI-thread block runs, so it is already current when
        // the Declarant page is navigated to.
        ProjectManager.SelectProject(project);

        _myLogger.LogInformation("Opening Project: {ProjectName}", project.Name);

        await Dispatcher.UIThread.InvokeAsync(() =>
        {
            _sidebarViewModel.IsSideBarButtonVisible = true;
            _sidebarViewModel.CurrentView = "Declarant";
            // Navigation is by the type's name, so renaming DeclarantViewModel changes the route
            // key.
            NavManager.Navigate(typeof(DeclarantViewModel).Name);
        });
    }

    private void CreateNewProject(string projectName)
    {
        ProjectManager.CreateNewProject(projectName);
        // Unlike OpenProject, this InvokeAsync is not awaited, so CreateNewProject can return
        // before the sidebar update and navigation have run.
        Dispatcher.UIThread.InvokeAsync(() =>
        {
            _sidebarViewModel.IsSideBarButtonVisible = true;
            _sidebarViewModel.CurrentView = "Declarant";
            NavManager.Navigate(typeof(DeclarantViewModel).Name);
        });
    }

    //-----------------------
    // Interfaces

    public void OnNavigatedTo(object? arg = null)
    {
        _myLogger.LogInformation("Loading Select Project View ");
        // Clearing the field here means a half-typed name does not survive leaving and returning
        // to the page.
        NewProjectName = string.Empty; // Reset the new project name field
    }

    public void OnNavigatedFrom()
    {
        _myLogger.LogInformation("Unloading Select Project View ");
    }

    //-----------------------

    partial void OnSelectedProjectChanged(ProjectModel? value)
    {
        // A null value, for example after the selection is cleared, is ignored and not logged.
        if (value is null) return;

        _myLogger.LogInformation("Selected Project: {ProjectName}", value.Name);
    }
}
