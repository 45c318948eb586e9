using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Controls;
using CommunityToolkit.Mvvm.DependencyInjection;
using DynamicData;
using Microsoft.Extensions.Logging;
using CylaRix.Localization;
using BeltaBex.Models.Declarant;
using BeltaBex.Models.ProjectManager;
using BeltaBex.Services.UserApplicationSetting;
using BeltaBex.Tools;

namespace BeltaBex.Services.ProjectManager;

/// <summary>
/// Manages projects in a system.
/// </summary>
public class ProjectManagerJson : IProjectManager
{
    /// <summary>
    /// Occurs when the current project is changed.
    /// </summary>
    public event EventHandler<EventArgs>? ProjectChanged;
    
    /// <summary>
    /// Occurs once when the project state is changed.
    /// Triggered when a property in the project has been updated. Useful if the project is part of the view model.
    /// </summary>
    public event EventHandler<EventArgs>? ProjectStateChanged;

    /// <summary>
    /// Gets the currently active project within the project manager.
    /// </summary>
    /// <remarks>
    /// This property provides access to the currently selected project and can be used to interact
    /// with its properties and associated operations. It is set when a project is selected or created
    /// in the application.
    /// </remarks>
    public ProjectModel? CurrentProject { get;  private set; }
    
    /// <summary>
    /// Gets a read-only list of all available projects.
    /// </summary>
    public IReadOnlyList<ProjectModel> AvailableProjects => _availableProjects;
    
    /// <summary>
    /// Resolved at construction, so the settings service must be registered before this manager is
    /// created.
    /// </summary>
    private readonly IUserSettings _userSettings = Ioc.Default.GetRequiredService<IUserSettings>();
    private readonly ObservableCollection<ProjectModel> _availableProjects = new();
    private static readonly ILogger<ProjectManagerJson> MyLogger = Ioc.Default.GetRequiredService<ILogger<ProjectManagerJson>>();

    /// <summary>
    /// Represents the implementation of the project manager using JSON storage format.
    /// </summary>
    /// <remarks>
    /// This class provides methods for managing projects, including creating, deleting,
    /// and refreshing the list of available projects. It integrates with user settings
    /// and leverages JSON serialization/deserialization for loading and saving project data.
    /// </remarks>
    public ProjectManagerJson()
    {
        // Gives the designer a non-null CurrentProject; at runtime it stays null until a project
        // is selected or created.
        if (Design.IsDesignMode)
            CurrentProject = new();
    }

    /// <summary>
    /// Updates the list of available projects by examining project folders located in the user's project home directory.
    /// </summary>
    /// <returns>A task representing the asynchronous operation of refreshing the project list.</returns>
    public async Task RefreshAvailableProjectsAsync()
    {
        // Cleared before the folder check, so a missing home folder leaves an empty list rather
        // than stale entries.
        _availableProjects.Clear();
        
        // Mock data for design mode
        if (Design.IsDesignMode)
        {
            _availableProjects.Add(new ProjectModel { Name = "Design time project" });
            return;
        }

        if (!Directory.Exists(_userSettings.UserProjectHomeFolder))
            return;

        var projects = Directory.GetDirectories(_userSettings.UserProjectHomeFolder);
        MyLogger.LogInformation("{Count} project found in user folder", projects.Length);

        // Each subfolder is read as one project whose JSON file has the same name as the folder,
        // e.g. "Alpha/Alpha.json"; all folders load concurrently.
        var tasks = projects.Select(async projectPath =>
        {
            var projectName = Path.GetFileName(projectPath);
            try
            {
                var jsonFilePath = Path.Combine(projectPath, projectName + ".json");
                var jsonOp = new JsonOperations();
                // A missing or null-deserializing file yields a fresh in-memory project that is
                // not saved here; the folder already exists, so only a warning is logged.
                var project = await jsonOp.LoadJsonToClass<ProjectModel>(jsonFilePath) ?? CreateEmptyProject(_userSettings.UserProjectHomeFolder, projectName);

                return project;
            }
            catch (Exception e)
            {
                MyLogger.LogError(e, "Failed to load project: {Name}", projectName);
                // A failed folder is logged and dropped from the list instead of failing the whole
                // refresh.
                return null;
            }
        });

        // Results keep the directory order returned by GetDirectories, not the order loads finish.
        var projectModels = await Task.WhenAll(tasks);
        var validProjectModels = projectModels.Where(model => model is not null).Cast<ProjectModel>();

        // The collection is mutated on the caller's thread after the await, so observers should
        // call this from the UI thread.
        _availableProjects.AddRange(validProjectModels);
    }

    /// <summary>
    /// Selects a specified project as the current project and notifies necessary components of the change.
    /// </summary>
    /// <param name="project">The project to be selected.</param>
    public void SelectProject(ProjectModel project)
    {
        CurrentProject = project;
        MyLogger.LogInformation("Selected project: {Project}", project.Name);

        // Only the name is stored; reopening depends on finding a project with that name among the
        // available projects.
        _userSettings.OpenedProject = project.Name;
        // This triggers a blocking save of the user settings before ProjectChanged fires.
        _userSettings.NotifyUserSettingsStateChanged();

        ProjectChanged?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Creates a new project with the specified name or selects an existing project if the name is already in use.
    /// </summary>
    /// <param name="projectName">The name of the project to create or select.</param>
    public void CreateNewProject(string projectName)
    {
        // Name match is ordinal and case-sensitive, while folder names on some file systems are
        // not, so "Demo" and "demo" can map to the same folder.
        var existingProject = _availableProjects.FirstOrDefault(model => model.Name == projectName);

        switch (existingProject)
        {
            // Si choix d'un existant
            case not null:
                SelectProject(existingProject);
                return;
            // Sinon, création d'un nouveau projet
            default:
            {
                MyLogger.LogInformation("Creating new project: {Project}", projectName);
                // Creates the folder but no JSON file; the file is written only on the first
                // NotifyProjectStateChanged.
                var newProject = CreateEmptyProject(_userSettings.UserProjectHomeFolder, projectName);
                _availableProjects.Add(newProject);

                SelectProject(newProject);
                return;
            }
        }
    }

    /// <summary>
    /// Creates a new empty project with the specified project name in the given projects folder.
    /// </summary>
    /// <param name="projectsFolder">The folder where the project will be created.</param>
    /// <param name="projectName">The name of the project to create.</param>
    /// <returns>The newly created project model.</returns>
    private static ProjectModel CreateEmptyProject(string projectsFolder, string projectName)
    {
        var projectPath = Path.Combine(projectsFolder, projectName);

        // An existing folder is reused and its files are left in place.
        if (!Directory.Exists(projectPath))
        {
            MyLogger.LogInformation("Creating project folder {ProjectPath}", projectPath);
            Directory.CreateDirectory(projectPath);
        }
        else
        {
            MyLogger.LogWarning("Project folder {ProjectPath} already exists", projectPath);
        }

        var project = new ProjectModel
        {
            Name = projectName,
            FolderPath = Path.Combine(projectsFolder, projectName),
            ProjectThumbnailFile = Path.Combine(projectsFolder, projectName, "Thumbnail.jpg"),
            SettingsFile =  Path.Combine(projectsFolder, projectName, projectName + ".json"),
            Declarant = new DeclarantModel
            {
                IsIndividual = true,
                IsOtherIndividual = true,
                Individual = new Individual { IsHonorificMr = true },
                LegalEntity = new LegalEntity { IsHonorificMr = true },
                OtherIndividual = new OtherIndividual { IsHonorificMr = true },
            },
        };

        return project;
    }

    /// <summary>
    /// Deletes the specified project and its associated data.
    /// </summary>
    /// <param name="project">The project to be deleted.</param>
    public void DeleteProject(ProjectModel project)
    {
        // A project whose folder is already gone is also left in the list, since the early return
        // skips the removal.
        if (!ProjectFolderExist(project.Name)) return;
        
        try
        {
            var folderPath = Path.Combine(_userSettings.UserProjectHomeFolder, project.Name);
            // Removed from the list only after the recursive delete succeeds; a locked file leaves
            // the folder partly deleted and the project still listed.
            Directory.Delete(folderPath, true);
            _availableProjects.Remove(project);
        }
        catch (IOException e)
        {
            MyLogger.LogError(e, "Error IO deleting project folder");
        }
        catch (Exception exception)
        {
            MyLogger.LogError(exception, "Error deleting project folder");
        }
    }

    /// <summary>
    /// Checks whether a folder for the specified project exists within the user's project home directory.
    /// </summary>
    /// <param name="projectName">The name of the project whose folder existence is being checked.</param>
    /// <returns>True if the project folder exists; otherwise, false.</returns>
    private bool ProjectFolderExist(string projectName)
    {
        try
        {
            var folderPath = Path.Combine(_userSettings.UserProjectHomeFolder, projectName);
            
            // Path.Combine with an empty home folder or a rooted name can resolve outside the home
            // folder, and Directory.Exists never throws, so the catch mainly guards Combine.
            if (!Directory.Exists(folderPath)) return false;
            
            MyLogger.LogWarning("Project Folder {FolderPath} existing", projectName);
            return true;
        }
        catch (Exception exception)
        {
            MyLogger.LogWarning("Project Folder {FolderPath} error", exception.Message);
        }

        return false;
    }
    /// <summary>
    /// Saves the current project settings to a JSON file.
    /// </summary>
    /// <returns>A task that represents the asynchronous save operation.</returns>
    /// <exception cref="ArgumentNullException">
    /// Thrown if the <c>CurrentProject</c> is <c>null</c>.
    /// </exception>
    private async Task SaveProjectFileAsync()
    {
        if (Design.IsDesignMode) return;
        // Reached when NotifyProjectStateChanged is called with no open project; the exception
        // comes back wrapped and is logged there.
        if (CurrentProject == null)
            throw new ArgumentNullException(nameof(CurrentProject), "Current project cannot be null.");

        try
        {
            var saveOp = new JsonOperations();
            await saveOp.SaveClassToJsonFileAsync(CurrentProject, CurrentProject.SettingsFile);
        }
        catch (Exception exception)
        {
            MyLogger.LogError(exception, "Error while saving project file");
        }
    }

    /// <summary>
    /// Clears the current project and updates the user settings to reflect the no-open-project state.
    /// </summary>
    public void ClearCurrentProject()
    {
        // ProjectChanged fires before the settings are cleared and saved, so handlers still see
        // the previous OpenedProject in the settings.
        CurrentProject = null;
        ProjectChanged?.Invoke(this, EventArgs.Empty);
        
        _userSettings.OpenedProject = null;
        _userSettings.NotifyUserSettingsStateChanged();
    }

    /// <summary>
    /// Notifies that the state of the current project has changed and synchronously saves the project file.
    /// </summary>
    public void NotifyProjectStateChanged()
    {
        // Handlers run before the save, so changes they make are included in the file written.
        ProjectStateChanged?.Invoke(this, EventArgs.Empty);

        try
        {
            // Blocks the caller until the write completes; save errors inside SaveProjectFileAsync
            // are already logged there, so only the null-project exception reaches this catch.
            Task.Run(async () => await SaveProjectFileAsync()).Wait();
        }
        catch (AggregateException ex)
        {
            foreach (var innerEx in ex.InnerExceptions)
            {
                MyLogger.LogError(innerEx, "An error occurred while saving the project file.");
            }
        }
    }
}
