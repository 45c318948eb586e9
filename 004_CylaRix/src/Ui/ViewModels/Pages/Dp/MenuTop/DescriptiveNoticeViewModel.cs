using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.DependencyInjection;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using BeltaBex.Models.DescriptiveNotice;
using BeltaBex.Services.ProjectManager;
using System;
using System.Collections.ObjectModel;
using CylaRix.Events;
using CylaRix.Localization;

namespace CylaRix.Ui.ViewModels.Pages.Dp.MenuTop;

[RegisterViewModel(ServiceLifetime.Singleton)]
public partial class DescriptiveNoticeViewModel : ViewModelBase, IHeaderedViewModel
{
    public string Header => "Notice";

    /// <summary>
    /// Project manager service
    /// </summary>
    private IProjectManager ProjectManager { get; } = Ioc.Default.GetService<IProjectManager>() ?? throw new InvalidOperationException("Project Manager not found.");

    /// <summary>
    /// Logger service use to write informations to log file
    /// </summary>
    private ILogger<DescriptiveNoticeViewModel> Logger { get; } = Ioc.Default.GetService<ILogger<DescriptiveNoticeViewModel>>() ?? throw new InvalidOperationException("ILogger service not found.");

    [ObservableProperty] private DescriptiveNoticeModel _currentDescriptiveNotice = new();
    private bool CanSave { get; set; }

    public void OnInitialized()
    {
        // The notice model comes from the current project, and Save writes it back.
        CurrentDescriptiveNotice = ProjectManager.CurrentProject.DescriptiveNotice;
        WeakReferenceMessenger.Default.Send(new CurrentPageChanged(locale.Text_DescriptiveNotice_PageTitle));
        Logger.LogInformation("Initialized");
    }

    public void OnLoaded()
    {
        CanSave = true;
        Logger.LogInformation("Loaded");
    }

    public void OnUnloaded()
    {
        CanSave = false;
        // Leaving the page puts the title back to the parent declaration page.
        WeakReferenceMessenger.Default.Send(new CurrentPageChanged(locale.Text_DeclarationPrealable));
        Logger.LogInformation("Unloaded");
    }

    /// <summary>
    /// Logs a change made to a specific property in the debug output
    /// </summary>
    /// <param name="change">a collection composed by the property name and the new value of the property</param>
    [RelayCommand]
    private void LogChange(ReadOnlyCollection<object?> change)
    {
        // At index 0 is the property name, at index 1 the new value of the property
        Logger.LogInformation("Field '{Name}' now has the value '{Value}'", change[0], change[1]);
    }

    /// <summary>
    /// Save data informations
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanSave))]
    private void Save()
    {
        // The command's CanExecute reads CanSave, which is true only between OnLoaded and
        // OnUnloaded. A save writes the notice back into the project and raises the project state
        // change.
        ProjectManager.CurrentProject.DescriptiveNotice = CurrentDescriptiveNotice;
        ProjectManager.NotifyProjectStateChanged();
    }
}
