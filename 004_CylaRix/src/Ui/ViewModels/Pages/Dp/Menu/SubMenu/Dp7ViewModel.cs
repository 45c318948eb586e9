/*
 * Gives the DP 7 page its fixed header and logs entering and leaving it, using a logger taken from
 * Ioc.Default when the instance is constructed.
 */
using CommunityToolkit.Mvvm.DependencyInjection;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using System;
using System.ComponentModel;
using System.Net.Http;

namespace CylaRix.Ui.ViewModels.Pages.Dp.Menu.SubMenu;

[RegisterViewModel(ServiceLifetime.Singleton)]
public class Dp7ViewModel : ViewModelBase, IHeaderedViewModel, INotifyPropertyChanged
{
    /// <summary>
    /// arg is accepted but ignored; the method only logs.
    /// </summary>
    public void OnNavigatedTo(object? arg = null)
    {
        _myLogger.LogInformation("Loading DP 7 View");
    }

    public void OnNavigatedFrom()
    {
        _myLogger.LogInformation("Unloading DP 7 View");
    }

    public string Header => "DP 7 - Environnement proche";

    /// <summary>
    /// A null GetService result throws InvalidOperationException here, so the view model cannot be
    /// created before a logger is registered.
    /// </summary>
    private readonly ILogger<Dp7ViewModel> _myLogger = Ioc.Default.GetService<ILogger<Dp7ViewModel>>() ?? throw new InvalidOperationException("ILogger service not found.");
}
