/*
 * Hosts a canvas control for the DP7 page, starting in GeoMap mode with geo scale 300 and map type
 * 2. The constructor resolves the project manager and the page view model from the default service
 * provider and throws InvalidOperationException if either is missing. It then adds the canvas view
 * to the root panel. Loaded calls the view model's OnNavigatedTo, and Unloaded calls
 * OnNavigatedFrom and then detaches both handlers.
 */
using System;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Interactivity;
using CylaRix.Controls;
using CommunityToolkit.Mvvm.DependencyInjection;
using BeltaBex.Services.ProjectManager;
using CylaRix.Ui.ViewModels.Pages.Dp.Menu.SubMenu;

namespace CylaRix.Ui.Views.Pages.Dp.Menu.SubMenu
{
	public partial class Dp7View : UserControl
	{
		private IProjectManager ProjectManager { get; }
		private readonly Dp7ViewModel _dp7ViewModel;
		public Dp7View()
		{
			ProjectManager = Ioc.Default.GetService<IProjectManager>() ?? throw new InvalidOperationException("IProjectManager service not found.");
			InitializeComponent();

			DataContext = Ioc.Default.GetService<Dp7ViewModel>() ?? throw new InvalidOperationException("DP1 View service not found.");
			_dp7ViewModel = DataContext as Dp7ViewModel ?? throw new InvalidOperationException("DP1 View Model service not found.");

			var canvasEldaNixViewModel = new CanvasEldaNixViewModel
            {
				
				InitialCanvasMode = "GeoMap",
				CurrentView = "DP7",
				CurrentGeoScale = 300,
				CurrentGeoMapType = 2
            };

			var canvasEldaNixViewPage = new CanvasEldaNixView(canvasEldaNixViewModel);

			Dp7RootPanel.Children.Add(canvasEldaNixViewPage);

			Loaded += OnLoadedDp7View;
			Unloaded += OnUnloadedDp7View;
		}

		private void OnUnloadedDp7View(object sender, RoutedEventArgs e)
		{
			_dp7ViewModel.OnNavigatedFrom();

	        // After this, loading the same instance again no longer reaches OnNavigatedTo.
	        Loaded -= OnLoadedDp7View;
		    Unloaded -= OnUnloadedDp7View;
		}

		private void OnLoadedDp7View(object sender, RoutedEventArgs e)
		{
			_dp7ViewModel.OnNavigatedTo();
		}
	}
}
