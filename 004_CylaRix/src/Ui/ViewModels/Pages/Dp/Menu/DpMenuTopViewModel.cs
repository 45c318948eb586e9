/*
 * Hosts the DP document pages as a singleton. Each sub-page view model is resolved from the
 * container once, when the object is built, and exposed so the view can bind to it. The object
 * also tracks which page is selected and that page's header. OnNavigatedTo chooses the page: an
 * "ExportPDF" argument selects the PDF page, a null argument runs the select command on the first
 * DP page, and any other argument keeps the earlier selection. Construction throws
 * InvalidOperationException if a required service is missing.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.DependencyInjection;
using CommunityToolkit.Mvvm.Input;
using MvvmNavigation.Avalonia.Abstractions;
using Microsoft.Extensions.Logging;
using BeltaBex.Services.ProjectManager;
using System.Collections.Generic;
using Microsoft.Extensions.DependencyInjection;
using CylaRix.Ui.ViewModels.Pages.Dp.Menu.SubMenu;
using CylaRix.Ui.ViewModels.Pages.Dp.MenuTop;

namespace CylaRix.Ui.ViewModels.Pages.Dp.Menu;

[RegisterViewModel(ServiceLifetime.Singleton)]
public partial class DpMenuTopViewModel : ViewModelBase, IHeaderedViewModel, INavigatedToAware
{
    //-----------------------
    // Props

    [ObservableProperty] private ViewModelBase _selectedDpProcessMenuPage;

    // Expose the DP ViewModels so the View can bind to them directly
    public Dp1ViewModel Dp1ViewModel { get; } = Ioc.Default.GetService<Dp1ViewModel>()
                                                ?? throw new InvalidOperationException("DP1 View Model service not found.");

    public Dp2ViewModel Dp2ViewModel { get; } = Ioc.Default.GetService<Dp2ViewModel>()
                                                ?? throw new InvalidOperationException("DP1 View Model service not found.");

    public Dp3ViewModel Dp3ViewModel { get; } = Ioc.Default.GetService<Dp3ViewModel>()
                                                ?? throw new InvalidOperationException("DP1 View Model service not found.");
    
    public Dp6ViewModel Dp6ViewModel { get; } = Ioc.Default.GetService<Dp6ViewModel>()
                                       ?? throw new InvalidOperationException("DP1 View Model service not found.");
    
    public Dp7ViewModel Dp7ViewModel { get; } = Ioc.Default.GetService<Dp7ViewModel>()
                                       ?? throw new InvalidOperationException("DP1 View Model service not found.");
    
    public Dp8ViewModel Dp8ViewModel { get; } = Ioc.Default.GetService<Dp8ViewModel>()
                                       ?? throw new InvalidOperationException("DP1 View Model service not found.");

    public GeneratePdfViewModel GeneratePdfViewModel { get; } = Ioc.Default.GetService<GeneratePdfViewModel>()
                                                                ?? throw new InvalidOperationException("GeneratePdf View Model service not found.");
    /// <summary>
    /// Replaced on every navigation to this page with the statuses held by the project manager's
    /// current project, keyed by string.
    /// </summary>
    [ObservableProperty] private IDictionary<string, bool> _completedViewStatuses;
    
    //-----------------------
    // Services
    

    private readonly IProjectManager _projectManager = Ioc.Default.GetService<IProjectManager>()
                                                       ?? throw new InvalidOperationException("IProjectManager service not found.");


    private readonly ILogger<DpMenuTopViewModel> _myLogger = Ioc.Default.GetService<ILogger<DpMenuTopViewModel>>()
                                                             ?? throw new InvalidOperationException("ILogger service not found.");
    

    //-----------------------
    // Commands

    [ObservableProperty]
    private string _header = string.Empty;

    /// <summary>
    /// Generates SelectDpProcessItemCommand, which OnNavigatedTo also runs, so both paths set the
    /// page and the header in the same way.
    /// </summary>
    [RelayCommand]
    private void SelectDpProcessItem(ViewModelBase viewModel)
    {
        // A null argument throws here, before any state changes.
        _myLogger.LogInformation("Select MenuTop Process Item: {ViewModelName}", viewModel.GetType().Name);

        SelectedDpProcessMenuPage = viewModel; // plus de switch
        // The cast throws InvalidCastException for a page that does not implement
        // IHeaderedViewModel, but only after SelectedDpProcessMenuPage has already been changed.
        Header = ((IHeaderedViewModel)viewModel).Header;
    }

    //-----------------------
    // Interfaces
    public void OnNavigatedTo(object? arg = null)
    {
        _myLogger.LogInformation("Loading DP Menu Top view");

        // An exact, case-sensitive match on the argument's ToString; "exportpdf" does not select
        // the PDF page. This branch leaves Header unchanged.
        if (arg is not null && arg.ToString() == "ExportPDF")
        {
            SelectedDpProcessMenuPage = GeneratePdfViewModel;
        }

        // Only a null argument resets to the first page, so returning with another non-null
        // argument keeps the page shown before.
        if (arg is null)
        {
            SelectDpProcessItemCommand.Execute(Dp1ViewModel); // Default to Dp1ViewModel
        }

        // Runs on every path, including the PDF export, so the statuses always come from the
        // project that is current at navigation time.
        CompletedViewStatuses = _projectManager.CurrentProject.CompletedViewStatuses;
        
        
    }

    public void OnNavigatedFrom()
    {
        _myLogger.LogInformation("Unloading DP Menu Top view");
    }
}
