/*
 * A singleton page view model for the second DP section. It supplies a fixed header, which the DP
 * menu copies when this page is selected, and it logs when it is loaded and unloaded.
 */
using Microsoft.Extensions.DependencyInjection;
using CommunityToolkit.Mvvm.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace CylaRix.Ui.ViewModels.Pages.Dp.Menu.SubMenu;

[RegisterViewModel(ServiceLifetime.Singleton)]
public partial class Dp2ViewModel : ViewModelBase, IHeaderedViewModel
{
    
    
    //-----------------------
    // Services
    private readonly ILogger<Dp2ViewModel> _myLogger = Ioc.Default.GetService<ILogger<Dp2ViewModel>>()
                                                       ?? throw new InvalidOperationException("ILogger service not found.");
    
    //-----------------------
    // Interfaces
    public void OnNavigatedTo(object? arg = null)
    {
        // This only logs; it sets no state, so calling it repeatedly has no effect.
        _myLogger.LogInformation("Loading DP 2 View");
    }

    public void OnNavigatedFrom()
    {
        _myLogger.LogInformation("Unloading DP 2 View");
        
    }

    //-----------------------
    // Props
    public string Header => "DP 2 - PLAN DE MASSE";
}
