/*
 * Builds the DP2 page by resolving its view model from the CommunityToolkit service locator and
 * placing a drawing canvas with shape tools enabled. No initial canvas mode is set in its view
 * model, and no geo scale is set on the canvas, which is kept in a field. Loaded and Unloaded pass
 * the page's entry and exit on to the view model.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using CylaRix.Ui.ViewModels.Pages.Dp.Menu.SubMenu;
using System;

namespace CylaRix.Ui.Views.Pages.Dp.Menu.SubMenu;

public partial class Dp2View : UserControl
{
    /// <summary>
    /// Typed reference to the same object assigned to DataContext, used by the lifecycle handlers.
    /// </summary>
    private readonly Dp2ViewModel _dp2ViewModel;
    /// <summary>
    /// Canvas created in the constructor and kept as a direct reference after it is added to
    /// Dp2RootPanel.
    /// </summary>
    private readonly CylaRix.Controls.CanvasEldaNixView _dp2CanvasEldaNixView;
    
    public Dp2View()
    {
        InitializeComponent();
        // A Dp2ViewModel must already be registered in Ioc.Default; a null result makes
        // construction fail with an exception.
        DataContext = CommunityToolkit.Mvvm.DependencyInjection.Ioc.Default.GetService<Dp2ViewModel>() ??
                      throw new InvalidOperationException("DP1 View service not found.");
		_dp2ViewModel = DataContext as Dp2ViewModel ?? throw new InvalidOperationException("DP1 View Model service not found.");

        // Création et ajout du contrôle CanvasEldaNixView au panel
        var canvasEldaNixViewModel = new Controls.CanvasEldaNixViewModel
        {
			IsComboBoxGeoScaleIsVisible = true,
			IsButtonPoolIsVisible = true,
			IsButtonShapeShapePov = true,
			IsButtonShapeShapeRoseDesVents = true,
			IsButtonShapeShapeLimiteTerrain = true,
			IsButtonShapeClosedIsVisible = true,
			IsButtonShapeRectangleIsVisible = true,
			IsButtonShapeLineIsVisible = true,
			IsButtonShapeTextIsVisible = true,
			IsButtonImportImageIsVisible = false,
			IsButtonResetIsVisible = true,
			IsButtonCompletedIsVisible = true,
			CurrentView = "DP2"
		};
		// The empty initializer leaves InitialGeoScale unassigned for this page.
		_dp2CanvasEldaNixView = new Controls.CanvasEldaNixView(canvasEldaNixViewModel)
        {
        };
		Dp2RootPanel.Children.Add(_dp2CanvasEldaNixView);

        // Abonnement aux événements
        Loaded += OnLoadedDp2View;
		Unloaded += OnUnloadedDp2View;
    }
	
	private void OnUnloadedDp2View(object? sender, RoutedEventArgs e)
	{
		// Removing both handlers means that reattaching this same instance raises no further
		// navigation calls.
		_dp2ViewModel.OnNavigatedFrom();

		// Désabonnement d'evenement.
		Loaded -= OnLoadedDp2View;
		Unloaded -= OnUnloadedDp2View;
	}

	private void OnLoadedDp2View(object? sender, RoutedEventArgs e)
	{
		// The view model receives null as its navigation parameter.
		_dp2ViewModel.OnNavigatedTo(null);
	}
}
