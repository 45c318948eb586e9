/*
 * Backs the cover page editor for the current project as a singleton whose steps follow its view's
 * lifecycle. OnInitialized takes the owner name from the declarant, announces the page, adopts the
 * project's first page and decodes its logo. OnLoaded and OnUnloaded toggle CanSave, which gates
 * the Save command. Picking a logo copies the image into the project folder, reloads the bitmap
 * and saves. Save writes the edited page back to the project.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Threading.Tasks;
using Avalonia.Media.Imaging;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.DependencyInjection;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.IdentityModel.Tokens;
using BeltaBex.Helpers;
using BeltaBex.Models.FirstPage;
using BeltaBex.Services.ProjectManager;
using BeltaBex.Tools;
using CylaRix.Events;
using CylaRix.Localization;
using MvvmNavigation.Avalonia;

namespace CylaRix.Ui.ViewModels.Pages.Dp.MenuTop;
[RegisterViewModel(ServiceLifetime.Singleton)]
public partial class FirstPageViewModel : ViewModelBase, IHeaderedViewModel, INotifyPropertyChanged
{
    /// <summary>
    /// The page being edited: OnInitialized replaces it with the project's page, and Save writes it
    /// back.
    /// </summary>
    [ObservableProperty]
    [NotNull]
    private FirstPageModel _currentFirstPage = new();
    [ObservableProperty]
    private Bitmap? _logo;
           
    /// <summary>
    /// Both services are resolved from the default container when the singleton is built, and
    /// construction throws if either one is not registered.
    /// </summary>
    private ILogger<FirstPageViewModel> Logger { get; } = Ioc.Default.GetService<ILogger<FirstPageViewModel>>() ??
                                                          throw new InvalidOperationException("ILogger service not found.");
    private IProjectManager ProjectManager { get; } = Ioc.Default.GetService<IProjectManager>() ??
                                                          throw new InvalidOperationException("Project Manager not found.");

    /// <summary>
    /// True only between OnLoaded and OnUnloaded; it is the CanExecute condition of the Save
    /// command.
    /// </summary>
    private bool CanSave { get; set; } 

    /// <summary>
    /// Expected to be called by the view once it has initialized to send the page identifier.
    /// </summary>
    public void OnInitialized()
    {
        // Runs before the page is read below, so the owner name it writes into the project's first
        // page is already in the adopted page.
        InitProjectOwnerName();
        WeakReferenceMessenger.Default.Send(new CurrentPageChanged(locale.Word_FirstPage));
        CurrentFirstPage = ProjectManager.CurrentProject.FirstPage;
        Logo = ImageHelper.MagickImageToAvaloniaBitmap(CurrentFirstPage.LogoPath);
        Logger.LogInformation("Initialized");
    }

    /// <summary>
    /// Expected to be called by the view when it is loaded.
    /// </summary>
    public void OnLoaded()
    {
        CanSave = true;
        Logger.LogInformation("Loaded");
    }

    /// <summary>
    /// Expected to be called by the view when it is unloaded.
    /// </summary>
    public void OnUnloaded()
    {
        CanSave = false;
        WeakReferenceMessenger.Default.Send(new CurrentPageChanged(locale.Text_DeclarationPrealable));
        Logger.LogInformation("Unloaded");
    }

    public string Header => "Page de garde";

    private void InitProjectOwnerName()
    {
        var decl = ProjectManager.CurrentProject.Declarant;
        
        string firstName = string.Empty;
        string lastName = string.Empty;
        // IsOtherIndividual is only the other contact's kind, so its names are taken only for a
        // declarant who is not an individual.
        if (decl.IsIndividual)
        {
            firstName = decl.Individual.FirstName ?? string.Empty;
            lastName = decl.Individual.LastName ?? string.Empty;
        }
        else if (decl.IsOtherIndividual)
        {
            firstName = decl.OtherIndividual.FirstName ?? string.Empty;
            lastName = decl.OtherIndividual.LastName ?? string.Empty;
        }

        // The non-short-circuit & evaluates both checks. Legal entity names replace the others
        // only when both names are empty, so a first name without a last name is kept.
        if ((firstName.IsNullOrEmpty()) & (lastName.IsNullOrEmpty()))
        {
            firstName = decl.LegalEntity.FirstName ?? string.Empty;
            lastName = decl.LegalEntity.LastName ?? string.Empty;
        }

        ProjectManager.CurrentProject.FirstPage.ProjectOwner.FirstName = firstName;
        ProjectManager.CurrentProject.FirstPage.ProjectOwner.LastName = lastName;
        // Notifies here because the owner name was written straight into the project rather than
        // through CurrentFirstPage.
        ProjectManager.NotifyProjectStateChanged();
    }

    [RelayCommand]
    private void LogChange(ReadOnlyCollection<object> change)
    {
        // Expects at least two items, field name first and then the value; a shorter collection
        // makes the indexer throw.
        Logger.LogInformation("Field '{Name}' now has the value '{Value}'",
            change[0], change[1]);
    }

    [RelayCommand]
    private async Task LoadLogo()
    {
        string filePath = await PickerSelector.FileImagePickerSelector().ConfigureAwait(true);
        // Backslashes become forward slashes, so C:\img\logo.png turns into C:/img/logo.png before
        // the file name is taken from it.
        filePath = filePath.Replace("\\", "/");
        if (!string.IsNullOrEmpty(filePath))
        {
            Logger.LogInformation("{Info}", filePath);
            ImageHelper.CopyImageToFolder(filePath, ProjectManager.CurrentProject.FolderPath,20,14.95, 300);
            CurrentFirstPage.LogoPath = Path.Combine(ProjectManager.CurrentProject.FolderPath,Path.GetFileName(filePath));
            Logo = ImageHelper.MagickImageToAvaloniaBitmap(CurrentFirstPage.LogoPath);
            // Called as a plain method, Save runs even when CanSave is false, since CanExecute
            // only gates the generated command.
            Save();
        }
    }

    [RelayCommand(CanExecute = nameof(CanSave))]
    private void Save()
    {
        ProjectManager.CurrentProject.FirstPage = CurrentFirstPage;
        ProjectManager.NotifyProjectStateChanged();
    }

}
