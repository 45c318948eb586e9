/*
 * Builds the DP3 page by placing a CanvasEldaNixView in the root panel, moving a grid declared in
 * this view's markup onto the canvas's drawing surface, and binding the canvas controls two-way to
 * the Dp3ViewModel taken from the IoC container. It also keeps AspectRatio equal to the top-view
 * image width divided by the model's Length. Loading and unloading the view call OnNavigatedTo and
 * OnNavigatedFrom on the view model.
 */
using System;
using System.Reactive.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.ReactiveUI;
using CylaRix.Controls;
using CylaRix.Ui.ViewModels.Pages.Dp.Menu.SubMenu;
using ReactiveUI;
using CommunityToolkit.Mvvm.DependencyInjection;

namespace CylaRix.Ui.Views.Pages.Dp.Menu.SubMenu
{
    public partial class Dp3View : ReactiveUserControl<Dp3ViewModel>
    {
        /// <summary>
        /// Registered as a direct property so that markup bindings are notified whenever
        /// SetAndRaise changes the backing field.
        /// </summary>
        public static readonly DirectProperty<Dp3View, double> AspectRatioProperty =
            AvaloniaProperty.RegisterDirect<Dp3View, double>("AspectRatio", o => o.AspectRatio, (o, v) => o.AspectRatio = v);

        private readonly Dp3ViewModel _dp3ViewModel;
        private CanvasEldaNixView _canvasEldaNixView = null!;
        private double _aspectRatio;

        public double AspectRatio
        {
            get => _aspectRatio;
            private set { SetAndRaise(AspectRatioProperty, ref _aspectRatio, value); }
        }

        public Dp3View()
        {
            InitializeComponent();

            DataContext = Ioc.Default.GetService<Dp3ViewModel>() ?? throw new InvalidOperationException("DP1 View service not found.");
            _dp3ViewModel = (DataContext as Dp3ViewModel) ?? throw new InvalidOperationException("DP1 View Model service not found.");
            
            // Adding CanvasEldaNixView to Dp3RootPanel
            _canvasEldaNixView = new CanvasEldaNixView(
                new CanvasEldaNixViewModel()
                {
                    IsButtonShapeLineIsVisible = true,
                    IsButtonShapeTextIsVisible = true,
                    IsButtonCompletedIsVisible = true,
                    IsToggleSwitchScaleIsVisible = true,
                    IsToggleSwitchNaturalFloorIsVisible = true,
                    CurrentView = "DP3",
                    SelectedGeoMapType = "",
                });

            Dp3RootPanel.Children.Add(_canvasEldaNixView);

            
            // Moving the drawing and tn grids from Dp3View.axaml to the DrawingCanvas

            #region [Moving the Grid From Dp3View.axaml to CanvasEldaNixView.axaml]
            var grid = ToBePlacedInCanvasGrid;

            // The grid is detached from its panel first, because an Avalonia control cannot be
            // added to a second parent while it still has one.
            Dp3RootPanel.Children.Remove(grid);
            
            // Width and height follow the drawing canvas's bounds, so the moved grid is resized
            // whenever the canvas is.
            grid[!WidthProperty] = _canvasEldaNixView.DrawingCanvas
                .GetObservable(BoundsProperty, rect => rect.Width)
                .ToBinding();
            
            grid[!HeightProperty] = _canvasEldaNixView.DrawingCanvas
                .GetObservable(BoundsProperty, rect => rect.Height)
                .ToBinding();
            
            // Set explicitly so the grid's bindings resolve against this view model rather than
            // whatever context it would inherit from its new parent.
            grid.DataContext = _dp3ViewModel;
            _canvasEldaNixView.DrawingCanvas.Children.Add(grid);
            #endregion
            
            #region [Binding buttons from CanvasEldaNixView.axaml ViewModel to Dp3's ViewModel VM]
            // Each Bind is two-way, so the toggles and the numeric boxes on the canvas read from
            // and write to the matching view-model properties.
            this.Bind(_dp3ViewModel, model => model.IsLadderVisible, view => view._canvasEldaNixView.ToggleSwitchScale.IsChecked);
            this.Bind(_dp3ViewModel, model => model.IsTnVisible, view => view._canvasEldaNixView.ToggleSwitchNaturalFloor.IsChecked);
            
            this.Bind(_dp3ViewModel, model => model.Length, view => view._canvasEldaNixView.LengthDp3Box.Value);
            this.Bind(_dp3ViewModel, model => model.Width, view => view._canvasEldaNixView.WidthDp3Box.Value);
            this.Bind(_dp3ViewModel, model => model.Depth, view => view._canvasEldaNixView.DepthDp3Box.Value);
            this.Bind(_dp3ViewModel, model => model.Tn1, view => view._canvasEldaNixView.Tn1Dp3Box.Value);
            this.Bind(_dp3ViewModel, model => model.Tn2, view => view._canvasEldaNixView.Tn2Dp3Box.Value);
            
            // Set after the bindings, so the line-shape button starts out checked.
            _canvasEldaNixView.ToggleButtonShapeLine.IsChecked = true;
            #endregion
            
            #region [AspectRatio Binding]
            
            // CombineLatest emits once both sources have produced a value, then on each change to
            // either. For example, width 400 with Length 200 gives 2.0. A Length of zero makes the
            // double division return Infinity, or NaN if the width is also zero.
            _dp3ViewModel.WhenAnyValue(model => model.Length)
                .CombineLatest(TopViewImage.GetObservable(BoundsProperty))
                .Select(tuple => tuple.Second.Width / (double)tuple.First)
                .BindTo(this, view => view.AspectRatio);
            #endregion
            
            Loaded += OnLoadedDp3View;
            Unloaded += OnUnloadedDp3View;
        }

        private void OnUnloadedDp3View(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
        {
            _dp3ViewModel.OnNavigatedFrom();
            // Both handlers are detached here, so each runs for only the first load and unload of
            // this instance.
            Loaded -= OnLoadedDp3View;
            Unloaded -= OnUnloadedDp3View;
        }

        private void OnLoadedDp3View(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
        {
            _dp3ViewModel.OnNavigatedTo(null);
        }
    }
}
