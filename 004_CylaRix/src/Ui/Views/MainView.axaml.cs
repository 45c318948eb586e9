using System;

using Avalonia.Controls;
using Avalonia.Interactivity;

using CommunityToolkit.Mvvm.DependencyInjection;

using MvvmNavigation.Avalonia;

using CylaRix.Ui.ViewModels;

namespace CylaRix.Ui.Views;

/// <summary>
/// MainView Interaction logic.
/// </summary>
public partial class MainView : UserControl
{
    /// <summary>
    /// The navigation manager for all MVVM Views.
    /// </summary>
    private readonly MvvmNavigationManager _navManager = Ioc.Default.GetService<MvvmNavigationManager>() ?? throw new InvalidOperationException("Nav Manager not found.");

    /// <summary>
    /// Main View ViewModel used for MainView.
    /// </summary>
    private readonly MainViewModel _mainViewModel = Ioc.Default.GetService<MainViewModel>() ?? throw new InvalidOperationException("Main View service not found.");

    /// <summary>
    /// Initializes a new instance of the <see cref="MainView"/> class.
    /// Default constructor.
    /// </summary>
    public MainView()
    {
        // The fields above resolve from Ioc.Default before this body runs, so construction throws
        // InvalidOperationException without those services.
        InitializeComponent(true);
        // MainContentControl is only assigned by InitializeComponent, so this must come after it.
        _navManager.SetTargetContentControl(MainContentControl!);

        Loaded += OnLoadedMainWindowView!;
        Unloaded += OnUnloadedMainWindowView!;
    }

    /// <summary>
    /// MainViewModel is a singleton, so this cleanup runs on the same instance at every unload.
    /// </summary>
    private void OnUnloadedMainWindowView(object sender, RoutedEventArgs e)
    {
        // Gets called once the View got unloaded/destroyed
        _mainViewModel.OnNavigatingFrom(); // Prepare closing down and cleanup ...
    }

    private void OnLoadedMainWindowView(object sender, RoutedEventArgs e)
    {
        // Gets called once the View is loaded
    }
}
