/*
 * A singleton page view model for the first DP section. It supplies a fixed header, which the DP
 * menu copies when this page is selected, and it logs when it is loaded and unloaded.
 */
using Microsoft.Extensions.DependencyInjection;
using CommunityToolkit.Mvvm.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace CylaRix.Ui.ViewModels.Pages.Dp.Menu.SubMenu;

[RegisterViewModel(ServiceLifetime.Singleton)]
public partial class Dp1ViewModel : ViewModelBase, IHeaderedViewModel
{
    
    
    //-----------------------
    // Services
    private readonly ILogger<Dp1ViewModel> _myLogger = Ioc.Default.GetService<ILogger<Dp1ViewModel>>()
                                                       ?? throw new InvalidOperationException("ILogger service not found.");
    
    //-----------------------
    // Interfaces
    public void OnNavigatedTo(object? arg = null)
    {
        // This only logs; it sets no state, so calling it repeatedly has no effect.
        _myLogger.LogInformation("Loading DP 1 View");
    }

    public void OnNavigatedFrom()
    {
        _myLogger.LogInformation("Unloading DP 1 View");
        
    }

    //-----------------------
    // Props
    public string Header => "DP 1 - PLAN DE SITUATION";
}
