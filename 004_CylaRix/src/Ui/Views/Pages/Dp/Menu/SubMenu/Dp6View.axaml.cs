/*
 * Hosts a canvas control set up for the DP6 page, starting in LorveRel mode with the image toggle,
 * import button and image list shown. The constructor resolves the project manager and the page
 * view model from the default service provider, reads any saved toggle state from the current
 * project, builds a CanvasEldaNixViewModel from it and adds the resulting view to the root panel.
 * Loaded and Unloaded forward to the view model's OnNavigatedTo and OnNavigatedFrom.
 */
using System;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Interactivity;
using CylaRix.Controls;
using CylaRix.Ui.Views.Pages.Dp.Menu.SubMenu;
using CommunityToolkit.Mvvm.DependencyInjection;
using BeltaBex.Services.ProjectManager;
using CylaRix.Ui.ViewModels.Pages.Dp.Menu.SubMenu;

namespace CylaRix.Ui.Views.Pages.Dp.Menu.SubMenu
{
	public partial class Dp6View : UserControl
	{
		private IProjectManager ProjectManager { get; }
		private readonly Dp6ViewModel _dp6ViewModel;
		public Dp6View()
		{
			ProjectManager = Ioc.Default.GetService<IProjectManager>() ?? throw new InvalidOperationException("IProjectManager service not found.");
			// Must run before Dp6RootPanel is used, because the named panel is created from the
			// XAML here.
			InitializeComponent();

			DataContext = Ioc.Default.GetService<Dp6ViewModel>() ?? throw new InvalidOperationException("DP1 View service not found.");
			_dp6ViewModel = DataContext as Dp6ViewModel ?? throw new InvalidOperationException("DP1 View Model service not found.");

			// The toggle defaults to checked when the current project has no saved state under the
			// DP6 key.
			bool isImageLorveRelToggleSwitchChecked = true;

			if (ProjectManager.CurrentProject.RentaRaImageToggleSwitchStates.ContainsKey("DP6 Image RentaRa 3D"))
			{
				isImageLorveRelToggleSwitchChecked = ProjectManager.CurrentProject.RentaRaImageToggleSwitchStates["DP6 Image RentaRa 3D"];
			}

	    var canvasEldaNixViewModel = new CanvasEldaNixViewModel
            {
				IsToggleSwitchImageLorveRelIsVisible = true,
                IsToggleSwitchImageLorveRelIsChecked = isImageLorveRelToggleSwitchChecked,
				IsButtonImportLorveRelImageIsVisible = true,
				IsImageListLorveRelIsVisible = true,
				InitialCanvasMode = "LorveRel",
	            CurrentView = "DP6"
			};

			var canvasEldaNixViewPage = new CanvasEldaNixView(canvasEldaNixViewModel);

			Dp6RootPanel.Children.Add(canvasEldaNixViewPage);

			Loaded += OnLoadedDp6View;
			Unloaded += OnUnloadedDp6View;
		}

		private void OnUnloadedDp6View(object sender, RoutedEventArgs e)
		{
			_dp6ViewModel.OnNavigatedFrom();

	        // Both handlers are removed after the first unload, so if this same instance is loaded
	        // again, OnNavigatedTo is not called.
	        Loaded -= OnLoadedDp6View;
		    Unloaded -= OnUnloadedDp6View;
		}

		private void OnLoadedDp6View(object sender, RoutedEventArgs e)
		{
			_dp6ViewModel.OnNavigatedTo();
		}
	}
}
