using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Media;
using CommunityToolkit.Mvvm.DependencyInjection;
using Microsoft.Extensions.Logging;
using BeltaBex.Services;
using BeltaBex.Services.ProjectManager;
using CylaRix.Events;
using CylaRix.Ui.ViewModels.Pages.Dp.MenuTop;
using System.Reactive.Linq;

namespace CylaRix.Ui.Views.Pages.Dp.MenuTop
{
    /// <summary>
    /// The initial map page for selecting a parcel and displaying its map image.
    /// </summary>
    public partial class GeoLocationSearchProjectView : UserControl
    {
        #region Private Types

        /// <summary>
        /// Mouse Click Status.
        /// </summary>
        private enum MouseButtonClicked
        {
            /// <summary>
            /// Move and release act only on LeftButton. None covers a press with neither left nor
            /// right down, such as the middle button.
            /// </summary>
            None,
            LeftButton,
            RightButton
        }

        #endregion Private Types

        #region Private Fields

        // The ViewModel of project page
        private readonly GeoLocationSearchProjectViewModel _geoLocationSearchProjectViewModel;

        // Service ProjectManager
        private readonly IProjectManager _projectManager;

        // Event manager
        private readonly EventAggregator _eventAggregator;

        // Mouse positions on the geo image
        private Point? _lastCanvasGeoMousePoint = null;
        /// <summary>
        /// The press point is kept for the whole drag so release can compute the total
        /// displacement. The last point advances on every move for incremental panning.
        /// </summary>
        private Point? _pressedCanvasGeoMousePoint = null;

        // Curent Mouse Button Clicked.
        private MouseButtonClicked _currentMouseClickedButton = MouseButtonClicked.None;

        #endregion Private Fields

        #region Window Logger

        /// <summary>
        /// instance of logger.
        /// </summary>
        private readonly ILogger<GeoLocationSearchProjectViewModel> _myLogger = Ioc.Default.GetService<ILogger<GeoLocationSearchProjectViewModel>>() ??
            throw new InvalidOperationException("ILogger service not found.");

        #endregion Window Logger

        #region Constants

        /// <summary>
        /// The project view name.
        /// </summary>
        private const string ProjectViewName = "Project";

        #endregion Constants

        /// <summary>
        /// Geo Map view constructor.
        /// </summary>
        public GeoLocationSearchProjectView()
        {
            // Initialiser le composant avant tout
            InitializeComponent();

            // Init DataContext
            DataContext = Ioc.Default.GetService<GeoLocationSearchProjectViewModel>();
            // The `as` cast turns both a missing service and one of another type into this
            // exception.
            _geoLocationSearchProjectViewModel = DataContext as GeoLocationSearchProjectViewModel ??
                                      throw new InvalidOperationException("Geo Search Project service not found.");

            // Event manager
            _eventAggregator = Ioc.Default.GetService<EventAggregator>() ??
                               throw new InvalidOperationException(
                                   "EventAggregator service not found.");

            // Service ProjectManager
            _projectManager = Ioc.Default.GetService<IProjectManager>() ??
                              throw new InvalidOperationException(
                                  "IProjectManager service not found.");

            // Enregistrer les gestionnaires d'événements après l'initialisation
            this.Loaded += OnLoadedGeoLocationSearchProjectView;
            // Both handlers are removed on the first unload, so a later Loaded no longer calls
            // OnNavigatedTo.
            this.Unloaded += OnUnLoadedGeoLocationSearchProjectView;

            // Enregistrer les gestionnaires d'événements pour le redimensionnement de la grille
            ParcelGrid.GetObservable(BoundsProperty)
                .Merge(CanvasViewBox.GetObservable(BoundsProperty))
                .Subscribe(rect => ArrangeRightGrid());

            // Enregistrer le gestionnaire d'événements pour le redimensionnement de l'image
            ViewGeoImage.GetObservable(Image.SourceProperty).Subscribe(ResetImageTranslate);
        }

        /// <summary>
        /// Event on loaded project view.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnLoadedGeoLocationSearchProjectView(object? sender, RoutedEventArgs e)
        {
            // Init context
            _geoLocationSearchProjectViewModel.OnNavigatedTo(null);
        }

        /// <summary>
        /// Event on Unloaded project view.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnUnLoadedGeoLocationSearchProjectView(object? sender, RoutedEventArgs e)
        {
            // Unregister datacontext  event
            _geoLocationSearchProjectViewModel.OnNavigatedFrom();

            // Dissociate the load/unload events
            this.Loaded -= OnLoadedGeoLocationSearchProjectView;
            this.Unloaded -= OnUnLoadedGeoLocationSearchProjectView;
        }

        /// <summary>
        /// Mouse press event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ScrollViewerGeoImage_PointerPressed(object? sender, PointerPressedEventArgs e)
        {
            // Recalcul the points position.
            var point = e.GetCurrentPoint(null);

            // Mouse clicked button
            _currentMouseClickedButton = point.Properties.IsLeftButtonPressed 
                                      ? MouseButtonClicked.LeftButton : point.Properties.IsRightButtonPressed 
                                      ? MouseButtonClicked.RightButton : MouseButtonClicked.None;


            // Selection parcel
            if (_geoLocationSearchProjectViewModel.DownloadProgress.HasValue
             || _currentMouseClickedButton == MouseButtonClicked.RightButton) 
            {
                // Prevent default left click behaviors
                e.Handled = true;
                // While a download is in progress, or on a right press, no points are stored. Move
                // and release then return early because of the same download check or a non-left
                // button.
                return;
            }

            // Save the mouse point position
            var mousePosition = e.GetPosition(GeoImageContainer);
            // Both points start at the press position. Move changes only the last point, so the
            // press point still holds the drag origin at release.
            _pressedCanvasGeoMousePoint = _lastCanvasGeoMousePoint = mousePosition;
            _myLogger.LogInformation("Clicked Current Mouse Position: {X}/{Y}", mousePosition.X, mousePosition.Y);

            // Close tootip
            ToolTip.SetIsOpen(GeoImageContainer, false);
        }                                     

        /// <summary>
        /// Mouse moves event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ScrollViewerGeoImage_PointerMoved(object? sender, PointerEventArgs e)
        {
            // Left button clicked ?
            if (_geoLocationSearchProjectViewModel.DownloadProgress.HasValue
             || _currentMouseClickedButton != MouseButtonClicked.LeftButton)
            {
                // Prevent default left click behaviors
                e.Handled = true;
                return;
            }

            // Current position
            var currentPosition = e.GetPosition(GeoImageContainer);
            // A move arriving after release (last point null) or without the left button held
            // leaves the image unchanged.
            if (_lastCanvasGeoMousePoint == null
             || ! e.GetCurrentPoint(GeoImageContainer).Properties.IsLeftButtonPressed)
                return;

            // Calculate current translation
            var diff = currentPosition - _lastCanvasGeoMousePoint.Value;
            // This assumes the XAML's TranslateTransform. Any other transform type, or none,
            // throws here.
            var renderTransform = (TranslateTransform)ViewGeoImage.RenderTransform!;
            renderTransform.X += diff.X;
            renderTransform.Y += diff.Y;

            // Advancing the reference point makes each move add only its own increment. For
            // example, moves at x=15 and then x=22 from a press at x=10 add 5 and then 7, not 5
            // and then 12.
            _lastCanvasGeoMousePoint = e.GetPosition(GeoImageContainer);
        }

        /// <summary>
        /// Mouse release event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ScrollViewerGeoImage_PointerReleased(object? sender, PointerReleasedEventArgs e)
        {
            // Left button clicked ?
            if (_geoLocationSearchProjectViewModel.DownloadProgress.HasValue
             || _currentMouseClickedButton != MouseButtonClicked.LeftButton
             || _pressedCanvasGeoMousePoint == null)
            {
                // Prevent default left click behaviors
                e.Handled = true;
                return;
            }

            // Calculer la nouvelle position en fonction du déplacement initial
            var currentPosition = e.GetPosition(GeoImageContainer);
            // The translation is press minus release, the opposite of the drag direction. For
            // example, press (300,200) and release (350,180) give (-50, 20).
            var translationX = _pressedCanvasGeoMousePoint.Value.X - currentPosition.X;
            var translationY = _pressedCanvasGeoMousePoint.Value.Y - currentPosition.Y;

            _myLogger.LogInformation("Released Current Mouse Position: {X}/{Y}", currentPosition.X, currentPosition.Y);
            // This also runs for a click without movement, passing (0, 0).
            _geoLocationSearchProjectViewModel.MoveGeoCoordinatesCenter(translationX, translationY);

            if (_lastCanvasGeoMousePoint == null
             || _currentMouseClickedButton != MouseButtonClicked.LeftButton)
                return;

            // Clearing the point stops further moves from panning until the next left press.
            _lastCanvasGeoMousePoint = null;
        }

        /// <summary>
        /// Reset the image translation 
        /// </summary>
        /// <param name="image"></param>
        private void ResetImageTranslate(IImage? image)
        {
            // reset image position
            _myLogger.LogInformation("Recent Scroll Viewer");
            // The offset added while dragging stays on the image until Source changes. Any new
            // source, including null, puts the image back at its layout position.
            var renderTransform = (TranslateTransform)ViewGeoImage.RenderTransform!;
            renderTransform.X = 0;
            renderTransform.Y = 0;
        }

        /// <summary>
        /// Check the numeric textbox values
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ParcelSelectionTextBox_OnTextChanged(object? sender, TextChangedEventArgs e)
        {
            // Stop propagation of event
            e.Handled = true;

            // Recent box
            var tb = (TextBox)sender!;
            // A null Text stays null, compares equal, and returns without assigning.
            var transform = tb.Text?.ToUpper();
            if (tb.Text == transform)
                return;

            // Assigning Text raises TextChanged again. On that second pass the text is already
            // uppercase, so the equality check above returns and stops the loop.
            tb.Text = transform;
        }

        /// <summary>
        /// Button complete
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ButtonComplete_OnClick(object? sender, RoutedEventArgs e)
        {
            // Compare statuses
            var status = _projectManager.CurrentProject.CompletedViewStatuses.TryGetValue(ProjectViewName, out var isCompleted) && isCompleted;

            // Inverse status
            status = !status;

            // Publish a signal to launch the animation.
            _eventAggregator.Publish(new TermineButtonClickedEvent(ProjectViewName, status));

            // update usermanager status
            _projectManager.CurrentProject.CompletedViewStatuses[ProjectViewName] = status;

            // Signal changing the status
            _projectManager.NotifyProjectStateChanged();
        }

        /// <summary>
        /// Arrange RightGrid width.
        /// </summary>
        private void ArrangeRightGrid()
        {
            // calc right margin
            var rightMargin = Math.Max(CanvasViewBox.Bounds.X + CanvasViewBox.Bounds.Width,
                                        ParcelGrid.Bounds.X + ParcelGrid.Bounds.Width);

            // Apply margin
            RightGrid.Margin = new Thickness(rightMargin + 100, 0, 0, 0);
        }                                  
    }
}
