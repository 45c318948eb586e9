/*
 * Hosts a canvas control set to start in geographic map mode, inside a page whose view model is
 * taken from the CommunityToolkit service locator. The constructor resolves the view model, builds
 * the canvas and adds it to the panel, then hooks Loaded and Unloaded so the view model hears when
 * the page enters and leaves the visual tree.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using CylaRix.Ui.ViewModels.Pages.Dp.Menu.SubMenu;
using System;

namespace CylaRix.Ui.Views.Pages.Dp.Menu.SubMenu;

public partial class Dp1View : UserControl
{
    /// <summary>
    /// Typed reference to the same object assigned to DataContext, kept so the lifecycle handlers
    /// can call it without casting.
    /// </summary>
    private readonly Dp1ViewModel _dp1ViewModel;
    public Dp1View()
    {
        InitializeComponent();

        // Ioc.Default must already hold a Dp1ViewModel registration when this constructor runs; if
        // GetService returns null, construction stops with an exception instead of leaving a view
        // without a model.
        DataContext = CommunityToolkit.Mvvm.DependencyInjection.Ioc.Default.GetService<Dp1ViewModel>() ??
                      throw new InvalidOperationException("DP1 View service not found.");
        _dp1ViewModel = DataContext as Dp1ViewModel ?? throw new InvalidOperationException("DP1 View Model service not found.");

        // Création et ajout du contrôle CanvasEldaNixView au panel
        var canvasEldaNixViewModel = new Controls.CanvasEldaNixViewModel
        {
            IsComboBoxGeoScaleIsVisible = true,
            IsComboBoxGeoMapTypeIsVisible = true,
            IsButtonZoneCouvertureIsVisible = true,
            IsButtonShapeTextIsVisible = true,
            IsButtonImportImageIsVisible = false,
            IsButtonResetIsVisible = true,
            IsButtonCompletedIsVisible = true,
            InitialCanvasMode = "GeoMap",
            CurrentView = "DP1"
        };
        // Assignation propriétés normales
        var dp1CanvasEldaNixView = new Controls.CanvasEldaNixView(canvasEldaNixViewModel)
        {
            InitialGeoScale = "1/1500"
        };
        // InitializeComponent has to run first because it assigns Dp1RootPanel.
        Dp1RootPanel.Children.Add(dp1CanvasEldaNixView);

        // Abonnement aux événements
        Loaded += OnLoadedDp1View;
        Unloaded += OnUnloadedDp1View;
    }

    private void OnUnloadedDp1View(object? sender, RoutedEventArgs e)
    {
        // Handlers are removed after the view model is notified, so a later reattach of this same
        // instance calls neither OnNavigatedTo nor OnNavigatedFrom again.
        _dp1ViewModel.OnNavigatedFrom();

        // Désabonnement d'evenement.
        Loaded -= OnLoadedDp1View;
        Unloaded -= OnUnloadedDp1View;
    }

    private void OnLoadedDp1View(object? sender, RoutedEventArgs e)
    {
        // No navigation parameter is passed; the view model receives null on each load.
        _dp1ViewModel.OnNavigatedTo(null);
    }
}
