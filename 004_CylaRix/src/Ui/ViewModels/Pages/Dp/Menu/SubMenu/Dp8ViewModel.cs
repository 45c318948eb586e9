/*
 * Gives the DP 8 page its fixed header and logs navigation to and from it; the only state is the
 * logger resolved at construction.
 */
using CommunityToolkit.Mvvm.DependencyInjection;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using System;
using System.ComponentModel;
using System.Net.Http;

namespace CylaRix.Ui.ViewModels.Pages.Dp.Menu.SubMenu;

[RegisterViewModel(ServiceLifetime.Singleton)]
public class Dp8ViewModel : ViewModelBase, IHeaderedViewModel, INotifyPropertyChanged
{
    public void OnNavigatedTo(object? arg = null)
    {
        _myLogger.LogInformation("Loading DP 8 View");
    }

    public void OnNavigatedFrom()
    {
        _myLogger.LogInformation("Unloading DP 8 View");
    }

    public string Header => "DP 8 - Environnement lointain";

    /// <summary>
    /// Resolved in a field initializer, so construction throws InvalidOperationException when
    /// Ioc.Default returns no logger.
    /// </summary>
    private readonly ILogger<Dp8ViewModel> _myLogger = Ioc.Default.GetService<ILogger<Dp8ViewModel>>() ?? throw new InvalidOperationException("ILogger service not found.");
}
