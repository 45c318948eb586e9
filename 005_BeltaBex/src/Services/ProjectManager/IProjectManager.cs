using BeltaBex.Models.ProjectManager;

namespace BeltaBex.Services.ProjectManager;

/// <summary>
/// Keeps the list of the user's projects and the one currently open.
/// </summary>
public interface IProjectManager
{
    event EventHandler<EventArgs>? ProjectChanged;
    event EventHandler<EventArgs>? ProjectStateChanged;
    ProjectModel? CurrentProject { get; }
    IReadOnlyList<ProjectModel> AvailableProjects { get; }
    Task RefreshAvailableProjectsAsync();
    void SelectProject(ProjectModel project);
    void CreateNewProject(string projectName);
    void DeleteProject(ProjectModel project);
    void ClearCurrentProject();
    void NotifyProjectStateChanged();
}
