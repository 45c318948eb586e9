/*
 * Gives the DP 6 page its fixed header and writes an information log line each time navigation
 * enters or leaves that page.
 */
using CommunityToolkit.Mvvm.DependencyInjection;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using System;
using System.ComponentModel;
using System.Net.Http;

namespace CylaRix.Ui.ViewModels.Pages.Dp.Menu.SubMenu;

[RegisterViewModel(ServiceLifetime.Singleton)]
public class Dp6ViewModel : ViewModelBase, IHeaderedViewModel, INotifyPropertyChanged
{
    public void OnNavigatedTo(object? arg = null)
    {
        _myLogger.LogInformation("Loading DP 6 View");
    }

    public void OnNavigatedFrom()
    {
        _myLogger.LogInformation("Unloading DP 6 View");
    }

    public string Header => "DP 6 - Insertion 3D";

    /// <summary>
    /// Fetched from Ioc.Default when the instance is built; a missing logger throws
    /// InvalidOperationException, so the provider must be configured first.
    /// </summary>
    private readonly ILogger<Dp6ViewModel> _myLogger = Ioc.Default.GetService<ILogger<Dp6ViewModel>>() ?? throw new InvalidOperationException("ILogger service not found.");

}
