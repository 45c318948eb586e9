/*
 * Hosts a canvas control for the DP8 page, starting in GeoMap mode with geo scale 1500 and map
 * type 2, after resolving only the page view model from the default service provider. Loaded calls
 * the view model's OnNavigatedTo. Unloaded calls OnNavigatedFrom and detaches both handlers, so a
 * later load of this instance skips OnNavigatedTo.
 */
using System;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Interactivity;
using CylaRix.Controls;
using CommunityToolkit.Mvvm.DependencyInjection;
using CylaRix.Ui.ViewModels.Pages.Dp.Menu.SubMenu;

namespace CylaRix.Ui.Views.Pages.Dp.Menu.SubMenu
{
	public partial class Dp8View : UserControl
	{
		private readonly Dp8ViewModel _dp8ViewModel;
		public Dp8View()
		{
			InitializeComponent();

			// Throws InvalidOperationException when the container has no Dp8ViewModel, so the page
			// cannot be built without that registration.
			DataContext = Ioc.Default.GetService<Dp8ViewModel>() ?? throw new InvalidOperationException("DP1 View service not found.");
			_dp8ViewModel = DataContext as Dp8ViewModel ?? throw new InvalidOperationException("DP1 View Model service not found.");

			var canvasEldaNixViewModel = new CanvasEldaNixViewModel
            {
				InitialCanvasMode = "GeoMap",
				CurrentView = "DP8",
				CurrentGeoScale = 1500,
				CurrentGeoMapType = 2
            };

			var canvasEldaNixViewPage = new CanvasEldaNixView(canvasEldaNixViewModel);

			Dp8RootPanel.Children.Add(canvasEldaNixViewPage);

			Loaded += OnLoadedDp8View;
			Unloaded += OnUnloadedDp8View;
		}

		private void OnUnloadedDp8View(object sender, RoutedEventArgs e)
		{
			_dp8ViewModel.OnNavigatedFrom();

	        Loaded -= OnLoadedDp8View;
		    Unloaded -= OnUnloadedDp8View;
		}

		private void OnLoadedDp8View(object sender, RoutedEventArgs e)
		{
			_dp8ViewModel.OnNavigatedTo();
		}
	}
}
