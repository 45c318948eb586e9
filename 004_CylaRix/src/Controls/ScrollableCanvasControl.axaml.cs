/*
 * Shows a map image, downloaded around a longitude/latitude center, beneath a drawing canvas that
 * can be panned with the right mouse button. On initialisation it looks up the current project's
 * first parcel, takes the project's saved position as the center and downloads an image at the
 * chosen type and scale through a fresh GeoImageService. On release, a right-button drag is
 * converted into a new center through the dataset's geotransform and a projection change; the
 * image is then fetched again and recentred. IsDownloadInProgress gates pointer handling while
 * lookups or downloads run, and OnCanvasReadyEvent reports when the loaded image has gone through
 * layout.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.LogicalTree;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.DependencyInjection;
using Microsoft.Extensions.Logging;
using BeltaBex.Helpers;
using BeltaBex.Interfaces;
using BeltaBex.Models.Parcel;
using BeltaBex.Services.AddressLookup;
using BeltaBex.Services.GeoImage;
using BeltaBex.Services.ProjectManager;
using OSGeo.GDAL;
using OSGeo.OSR;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace CylaRix.Controls;

public partial class ScrollableCanvasControl : UserControl, ICanvasControl
{
    // instancier le logger
    private static readonly ILogger<ScrollableCanvasControl> MyLogger = Ioc.Default.GetService<ILogger<ScrollableCanvasControl>>() ??
                                                                        throw new InvalidOperationException("ILogger service not found.");

    /// <summary>
    /// Raised immediately on initialisation when the map is hidden, otherwise by
    /// GeoImageScrollViewer_LayoutUpdated after an image download.
    /// </summary>
    public EventHandler OnCanvasReadyEvent;

    public static readonly StyledProperty<double?> GeoImageDownloadProgressProperty =
        AvaloniaProperty.Register<ScrollableCanvasControl, double?>(nameof(GeoImageDownloadProgress));

    public static readonly StyledProperty<Bitmap> CanvasBackgroundImageProperty =
        AvaloniaProperty.Register<ScrollableCanvasControl, Bitmap>(nameof(CanvasBackgroundImage));

    public static readonly StyledProperty<double?> CanvasBackgroundImageWidthProperty =
        AvaloniaProperty.Register<ScrollableCanvasControl, double?>(nameof(CanvasBackgroundImageWidth));

    public static readonly StyledProperty<double?> CanvasBackgroundImageHeightProperty =
        AvaloniaProperty.Register<ScrollableCanvasControl, double?>(nameof(CanvasBackgroundImageHeight));

    public static readonly StyledProperty<Bitmap> GeoImageProperty =
        AvaloniaProperty.Register<ScrollableCanvasControl, Bitmap>(nameof(GeoImage));

    /// <summary>
    /// The default "Satellite" is mapped by SetGeoMapType during initialisation.
    /// </summary>
    public static readonly StyledProperty<string> GeoImageTypeProperty =
        AvaloniaProperty.Register<ScrollableCanvasControl, string>(nameof(GeoImageType), "Satellite");

    /// <summary>
    /// Written as "1/N"; SetGeoMapScale keeps N, so this default matches the 500 held in
    /// _currentGeoScale.
    /// </summary>
    public static readonly StyledProperty<string> GeoImageScaleProperty =
        AvaloniaProperty.Register<ScrollableCanvasControl, string>(nameof(GeoImageScale), "1/500");

    public static readonly StyledProperty<bool> IsMapVisibleProperty =
        AvaloniaProperty.Register<ScrollableCanvasControl, bool>(nameof(IsMapVisible), true);

    public static readonly StyledProperty<bool> IsCanvasPanOnProperty =
        AvaloniaProperty.Register<ScrollableCanvasControl, bool>(nameof(IsCanvasPanOn), true);

    /// <summary>
    /// Off by default, which makes PointerMoved and PointerReleased return before any panning.
    /// </summary>
    public static readonly StyledProperty<bool> IsCanvasPanEnabledProperty =
        AvaloniaProperty.Register<ScrollableCanvasControl, bool>(nameof(IsCanvasPanEnabled), false);

    public static readonly StyledProperty<bool> IsBackgroundImageSetProperty =
        AvaloniaProperty.Register<ScrollableCanvasControl, bool>(nameof(IsBackgroundImageSet), false);

    /// <summary>
    /// Two-way so the map center can flow back to a bound view model; the code writes the keys
    /// "Long" and "Lat".
    /// </summary>
    public static readonly StyledProperty<Dictionary<string, double>>
        CanvasCenterGeoPositionProperty =
            AvaloniaProperty.Register<ScrollableCanvasControl, Dictionary<string, double>>(
                nameof(CanvasCenterGeoPosition),
                defaultBindingMode: BindingMode.TwoWay
            );

    /// <summary>
    /// Resolved at construction; if the service is not registered, creating the control throws.
    /// </summary>
    private readonly IAddressLookup _addressLookup =
        Ioc.Default.GetService<IAddressLookup>() ??
        throw new InvalidOperationException("IAddressLockup service not found.");

    private readonly IProjectManager _projectManager =
        Ioc.Default.GetService<IProjectManager>() ??
        throw new InvalidOperationException("IProjectManager service not found.");

    /// <summary>
    /// Replaced by a new instance on each LoadGeoImage call; drag reloads reuse the current one.
    /// </summary>
    private GeoImageService _geoImageCadastre = new();

    /// <summary>
    /// Ordered as [longitude, latitude]; LoadGeoImage does nothing until it holds at least two
    /// values.
    /// </summary>
    private List<double> _currentCoordinatesCenter = [];

    private readonly CancellationTokenSource _cancellationTokenSourceGeoImageLoading = new();

    /// <summary>
    /// Denominator of the map scale, so "1/500" gives 500.
    /// </summary>
    private int _currentGeoScale = 500;

    private IReadOnlyList<ParcelModel>? ParcelCollection;

    /// <summary>
    /// Pointer position at the right-button press, kept fixed for the whole drag so the release can
    /// compute the total displacement.
    /// </summary>
    private double MouseClickedPositionX;

    private double MouseClickedPositionY;

    private double? _lastGeoScale;

    private IEnumerable<double>? _lastCurrentCoordinatesCenter;

    private string _currentPostalCode = string.Empty;

    private bool _isViewGeoImageCentered;

    /// <summary>
    /// Position of the previous pointer move during a right-button drag, or null when no drag is
    /// under way.
    /// </summary>
    private Avalonia.Point? _lastCanvasGeoMousePoint;

    private MouseButtonClicked _currentMouseClickedButton = MouseButtonClicked.None;

    private StandardCursorType _currentCursorType = StandardCursorType.None;

    /// <summary>
    /// Set while a parcel lookup or image download runs; pointer handlers return early and
    /// LoadGeoImage uses it to decide whether to dispose the old service.
    /// </summary>
    private bool _isDownloadInProgress;

    private int _geoMapType;

    private double GeoCurrentPositionLatitude { get; set; }

    private double GeoCurrentPositionLongitude { get; set; }

    public bool IsDownloadInProgress
    {
        get => _isDownloadInProgress;
        set => _isDownloadInProgress = value;
    }

    public bool IsCanvasReady { get; set; }

    public double? GeoImageDownloadProgress
    {
        get => GetValue(GeoImageDownloadProgressProperty);
        set => SetValue(GeoImageDownloadProgressProperty, value);
    }

    public Bitmap? CanvasBackgroundImage
    {
        get => GetValue(CanvasBackgroundImageProperty);
        set => SetValue(CanvasBackgroundImageProperty, value);
    }

    public double? CanvasBackgroundImageWidth
    {
        get => GetValue(CanvasBackgroundImageWidthProperty);
        set => SetValue(CanvasBackgroundImageWidthProperty, value);
    }

    public double? CanvasBackgroundImageHeight
    {
        get => GetValue(CanvasBackgroundImageHeightProperty);
        set => SetValue(CanvasBackgroundImageHeightProperty, value);
    }

    public Bitmap? GeoImage
    {
        get => GetValue(GeoImageProperty);
        set => SetValue(GeoImageProperty, value);
    }

    public string GeoImageType
    {
        get => GetValue(GeoImageTypeProperty);
        set => SetValue(GeoImageTypeProperty, value);
    }

    public string GeoImageScale
    {
        get => GetValue(GeoImageScaleProperty);
        set => SetValue(GeoImageScaleProperty, value);
    }

    public bool IsMapVisible
    {
        get => GetValue(IsMapVisibleProperty);
        set => SetValue(IsMapVisibleProperty, value);
    }

    public bool IsCanvasPanOn
    {
        get => GetValue(IsCanvasPanOnProperty);
        set => SetValue(IsCanvasPanOnProperty, value);
    }

    public bool IsCanvasPanEnabled
    {
        get => GetValue(IsCanvasPanEnabledProperty);
        set => SetValue(IsCanvasPanEnabledProperty, value);
    }

    public bool IsBackgroundImageSet
    {
        get => GetValue(IsBackgroundImageSetProperty);
        set => SetValue(IsBackgroundImageSetProperty, value);
    }

    public Dictionary<string, double>? CanvasCenterGeoPosition
    {
        get => GetValue(CanvasCenterGeoPositionProperty);
        set => SetValue(CanvasCenterGeoPositionProperty, value);
    }

    /// <summary>
    /// Loading is deferred to the Initialized handler so the named XAML elements exist before they
    /// are used.
    /// </summary>
    public ScrollableCanvasControl()
    {
        InitializeComponent();
        IsCanvasReady = false;

        Initialized += ScrollableCanvasControl_Initialized;
    }

    /// <summary>
    /// Matching trims and ignores case, so " Satellite " gives 2; any other text leaves the
    /// previous map type unchanged.
    /// </summary>
    private void SetGeoMapType(string mapType)
    {
        if (string.IsNullOrEmpty(mapType)) return;

        switch (mapType.Trim().ToLower())
        {
            case "cadastre":
                _geoMapType = 0;
                break;
            case "satellite":
                _geoMapType = 2;
                break;
        }
    }

    /// <summary>
    /// Takes the part after the slash, so "1/250" sets the scale to 250, then marks the canvas not
    /// ready and reloads the image.
    /// </summary>
    private async void SetGeoMapScale(string mapScale)
    {
        if (string.IsNullOrEmpty(mapScale)) return;

        _ = int.TryParse(mapScale.Split('/')[1], out _currentGeoScale);
        IsCanvasReady = false;
        await LoadGeoImage();
    }

    public Avalonia.Controls.Canvas GetDrawingCanvas() => canvas;

    /// <summary>
    /// The Changed observables are shared by every instance of the control, so each subscription
    /// first checks that the change belongs to this one.
    /// </summary>
    private async void ScrollableCanvasControl_Initialized(object sender, EventArgs e)
    {
        // Set up event handlers
        CanvasBackgroundImageProperty.Changed.Subscribe(change =>
        {
            if (!ReferenceEquals(change.Sender, this))
                return;

            // Keeps IsBackgroundImageSet true exactly while a non-null background bitmap is
            // assigned.
            if (change.NewValue.HasValue)
                IsBackgroundImageSet = change.NewValue.Value != null;
        });

        IsMapVisibleProperty.Changed.Subscribe(change =>
        {
            if (!ReferenceEquals(change.Sender, this))
                return;

            if (change.NewValue.HasValue)
            {
                ViewGeoImage.IsVisible = change.NewValue.Value;
            }
        });

        GeoImageTypeProperty.Changed.Subscribe(change =>
        {
            if (!ReferenceEquals(change.Sender, this))
                return;

            if (!change.NewValue.HasValue)
                return;

            if (change.NewValue.Value == change.OldValue.Value)
                return;

            // While the map is hidden a new type is neither recorded nor downloaded.
            if (IsMapVisible)
            {
                SetGeoMapType(change.NewValue.Value);
                _ = LoadGeoImage();
            }
        });

        GeoImageScaleProperty.Changed.Subscribe(change =>
        {
            if (!ReferenceEquals(change.Sender, this))
                return;

            if (change.NewValue.HasValue)
            {
                SetGeoMapScale(change.NewValue.Value);
            }
        });

        IsCanvasPanOnProperty.Changed.Subscribe(change =>
        {
            if (!change.NewValue.HasValue)
                return;
        });

        IsCanvasPanEnabledProperty.Changed.Subscribe(change =>
        {
            if (!ReferenceEquals(change.Sender, this))
                return;

            // Turning panning off gives the container a fixed 548 by 594 size, the same size
            // SaveMapAsImage renders.
            if (change.NewValue.HasValue && change.NewValue == false)
            {
                canvasContainer.Width = 548;
                canvasContainer.Height = 594;
            }
        });

        ViewGeoImage.SizeChanged += ViewGeoImage_SizeChanged;

        // si la carte n'est pas visible
        if (!IsMapVisible)
        {
            IsCanvasReady = true;
            OnCanvasReadyEvent?.Invoke(this, EventArgs.Empty);
            return;
        }

        SetGeoMapType(GeoImageType);
        // At this point the center list is still empty, so the reload started here stops at its
        // coordinate check; the real download is the one after the parcel lookup.
        SetGeoMapScale(GeoImageScale);

        await LoadParcelAsync();

        await LoadGeoImage();

        // Places the image's middle under the viewport's middle once the first image is in place.
        CenterImage();
    }

    private void ViewGeoImage_SizeChanged(object sender, SizeChangedEventArgs e) => CenterImage();

    private void ScrollViewerGeoImage_PointerPressed(object sender, PointerPressedEventArgs e)
    {
        // The button is recorded before the download check so that PointerReleased, which tests
        // it, reflects the latest press even if it happened during a download.
        var point = e.GetCurrentPoint(this);

        _currentMouseClickedButton = point.Properties.IsLeftButtonPressed
            ? MouseButtonClicked.LeftButton
            : point.Properties.IsRightButtonPressed
                ? MouseButtonClicked.RightButton
                : MouseButtonClicked.None;

        if (IsDownloadInProgress)
            return;

        point = e.GetCurrentPoint(this);
        if (!point.Properties.IsRightButtonPressed)
            return;

        // Only presses on the Canvas start a drag; presses on other senders are marked handled and
        // go no further.
        if (sender is not Avalonia.Controls.Canvas)
        {
            e.Handled = true;
            return;
        }

        point = e.GetCurrentPoint(this);
        var position = point.Position;
        // Both the moving reference point and the fixed press origin start at the press position.
        _lastCanvasGeoMousePoint = position;

        MouseClickedPositionX = position.X;
        MouseClickedPositionY = position.Y;

        SetCursor(StandardCursorType.Hand);
    }

    private bool isCursorOverrideOn;

    /// <summary>
    /// Once a call passes true, later calls are ignored until one passes false, which clears the
    /// lock and applies its cursor; for example, the Hand set during a drag holds until the Arrow
    /// sent on release.
    /// </summary>
    public void SetCursor(StandardCursorType cursor, bool? overrideCursor = null)
    {
        if (isCursorOverrideOn)
            if (overrideCursor.HasValue && !overrideCursor.Value)
                isCursorOverrideOn = false;
            else
                return;

        isCursorOverrideOn = overrideCursor ?? false;

        if (_currentCursorType == cursor) return;

        Cursor = new Cursor(cursor);
    }

    /// <summary>
    /// Each move shifts the container and the canvas by the same amount, so drawings stay aligned
    /// with the map.
    /// </summary>
    private void ScrollViewerGeoImage_PointerMoved(object sender, PointerEventArgs e)
    {
        if (!IsCanvasPanEnabled)
            return;

        if (!IsCanvasPanOn)
            return;

        if (IsDownloadInProgress)
            return;

        if (sender is not Avalonia.Controls.Canvas)
        {
            e.Handled = true;
            return;
        }

        var mousePoint = e.GetCurrentPoint(this).Position;

        if (!_lastCanvasGeoMousePoint.HasValue)
            return;

        if (!e.GetCurrentPoint(this)
                .Properties.IsRightButtonPressed)
            return;
        SetCursor(StandardCursorType.Hand, true);

        // Movement since the previous event, for example from (100,100) to (110,95) gives (10,-5);
        // both transforms then move 10 right and 5 up.
        var delta = mousePoint - _lastCanvasGeoMousePoint.Value;

        // The cast assumes both elements use a TranslateTransform as their render transform.
        var transformContainer = (TranslateTransform)canvasContainer.RenderTransform;
        transformContainer.X += delta.X;
        transformContainer.Y += delta.Y;

        var transformCanvas = (TranslateTransform)canvas.RenderTransform;
        transformCanvas.X += delta.X;
        transformCanvas.Y += delta.Y;

        // Updating the reference point keeps each step incremental, so the transforms add up to
        // the whole drag.
        _lastCanvasGeoMousePoint = mousePoint;
    }

    private async void ScrollViewerGeoImage_PointerReleased(
        object sender,
        PointerReleasedEventArgs e
    )
    {
        if (!IsCanvasPanEnabled)
            return;

        if (!IsCanvasPanOn)
            return;

        if (IsDownloadInProgress)
            return;

        if (_currentMouseClickedButton != MouseButtonClicked.RightButton)
            return;

        if (sender is not Avalonia.Controls.Canvas)
        {
            e.Handled = true;
            return;
        }

        SetCursor(StandardCursorType.Arrow, false);

        // Uses the total displacement from the press, for example press (200,150) and release
        // (260,150) give (60,0).
        var position = e.GetCurrentPoint(this).Position;

        var delta = new Avalonia.Point(position.X - MouseClickedPositionX,
            position.Y - MouseClickedPositionY);

        // A drag with no movement ends here without a reload.
        if (delta.X == 0 && delta.Y == 0)
            return;

        // Turns the drag into a new geographic center before the image is downloaded again around
        // it.
        UpdateGeoCoordinates(delta);
        _isViewGeoImageCentered = false;
        _currentCoordinatesCenter = new List<double>
        {
            GeoCurrentPositionLongitude,
            GeoCurrentPositionLatitude
        };

        // Reuses the service already opened on the data source; only the center changes, with the
        // scale unchanged.
        await LoadGeoImageAsync();
        CenterImage();

        // Publishes the new center through the two-way property after the reload.
        CanvasCenterGeoPosition = new Dictionary<string, double>
        {
            { "Long", GeoCurrentPositionLongitude },
            { "Lat", GeoCurrentPositionLatitude }
        };

        // Clearing the point stops further move events from panning until the next right press.
        if (_lastCanvasGeoMousePoint.HasValue &&
            _currentMouseClickedButton == MouseButtonClicked.RightButton)
            _lastCanvasGeoMousePoint = null;
    }

    private enum MouseButtonClicked
    {
        None,
        LeftButton,
        RightButton
    }

    /// <summary>
    /// Zeroes both translations, undoing any pan shift.
    /// </summary>
    private void ResetImageTranslate()
    {
        MyLogger.LogInformation("Reset canvas transform");

        var transformContainer = (TranslateTransform)canvasContainer.RenderTransform;
        transformContainer.X = 0;
        transformContainer.Y = 0;

        var transformCanvas = (TranslateTransform)canvas.RenderTransform;
        transformCanvas.X = 0;
        transformCanvas.Y = 0;
    }

    /// <summary>
    /// A drag to the right means the viewer wants to see what lies to the left, hence the negated
    /// delta added to the bitmap's center pixel: a 1000 by 800 bitmap dragged by (60,0) gives pixel
    /// (440,400).
    /// </summary>
    private void UpdateGeoCoordinates(Avalonia.Point delta)
    {
        // Without an opened dataset there is no geotransform, and the current position is left as
        // it was.
        if (_geoImageCadastre?.GeoImageModel?.Dataset == null) return;

        var deltaX = -delta.X;
        var deltaY = -delta.Y;

        var viewportWidth = GeoImageScrollViewer.DesiredSize.Width;
        var viewportHeight = GeoImageScrollViewer.DesiredSize.Height;

        var centerX = viewportWidth / 2;
        var centerY = viewportHeight / 2;

        var geoCenterX = GeoImage?.Size.Width / 2;
        var geoCenterY = GeoImage?.Size.Height / 2;

        var imageCenterX = geoCenterX + deltaX;
        var imageCenterY = geoCenterY + deltaY;

        var geoTransform = new double[6];
        _geoImageCadastre.GeoImageModel.Dataset.GetGeoTransform(geoTransform);

        // GDAL affine geotransform: origin plus pixel size and rotation terms map the pixel column
        // and row to projected coordinates.
        var geoX = geoTransform[0] + geoTransform[1] * imageCenterX + geoTransform[2] * imageCenterY;
        var geoY = geoTransform[3] + geoTransform[4] * imageCenterX + geoTransform[5] * imageCenterY;

        // The projected point is read as Web Mercator (EPSG:3857) and converted to WGS 84
        // (EPSG:4326) degrees.
        using var sourceSRS = new SpatialReference(string.Empty);
        sourceSRS.ImportFromEPSG(3857);

        using var targetSRS = new SpatialReference(string.Empty);
        targetSRS.ImportFromEPSG(4326);

        using var transform = new CoordinateTransformation(sourceSRS, targetSRS);
        var point = new[] { geoX ?? 0, geoY ?? 0, 0 };

        transform.TransformPoint(point);
        var latitude = point[0];
        var longitude = point[1];

        GeoCurrentPositionLatitude = latitude;
        GeoCurrentPositionLongitude = longitude;

        _currentCoordinatesCenter = [longitude, latitude];
    }

    /// <summary>
    /// When the image element is laid out with a source, any pan shift is dropped and the view is
    /// flagged as centered.
    /// </summary>
    private void GeoImage_OnLayoutUpdated(object sender, EventArgs e)
    {
        if (sender is not Avalonia.Controls.Image || ViewGeoImage.Source == null)
            return;

        ResetImageTranslate();

        _isViewGeoImageCentered = true;
    }

    /// <summary>
    /// Shifts the container left and up by half the amount the image exceeds the viewport; a 1000
    /// pixel wide image in a 548 pixel viewer gives an offset of 226, so X becomes -226.
    /// </summary>
    private void CenterImage()
    {
        var ecart = (ViewGeoImage.Bounds.Width - GeoImageScrollViewer.Bounds.Width) / 2;
        var ecart2 = (ViewGeoImage.Bounds.Height - GeoImageScrollViewer.Bounds.Height) / 2;

        var transformContainer = (TranslateTransform)canvasContainer.RenderTransform;
        transformContainer.X = -ecart;
        transformContainer.Y = -ecart2;

        var transformCanvas = (TranslateTransform)canvas.RenderTransform;
        transformCanvas.X = 0;
        transformCanvas.Y = 0;
    }

    /// <summary>
    /// Needs a current project with at least one parcel; only the first parcel is looked up, using
    /// an empty postal code.
    /// </summary>
    private async Task LoadParcelAsync()
    {
        if (_projectManager.CurrentProject == null) return;

        if (!_projectManager.CurrentProject.ParcelList.Any()) return;

        IsDownloadInProgress = true;

        var firstParcel = _projectManager.CurrentProject.ParcelList[0].Parcel;
        var municipalityCode = firstParcel.properties.municipalitycode;
        var departmentCode = firstParcel.properties.departmentcode;
        var section = firstParcel.properties.section;
        var number = firstParcel.properties.number;
        var postalCode = "";

        ParcelCollection = await _addressLookup.GetGeoPortalParcelListAsync(municipalityCode, departmentCode, section, number, postalCode);

        // Anything other than exactly one match stops here, leaving the center list unchanged so
        // the following image load is skipped when it was still empty.
        if (ParcelCollection.Count != 1)
        {
            NotificationHelper.ShowNotification("Parcel", "Parcel introuvable", Avalonia.Controls.Notifications.NotificationType.Error);
            IsDownloadInProgress = false;
            return;
        }

        // The lookup key is the department code followed by the municipality code, for example
        // "75" and "056" give "75056".
        _currentPostalCode = departmentCode + municipalityCode;
        _currentCoordinatesCenter = _projectManager.CurrentProject.CurrentGeoPosition;

        IsDownloadInProgress = false;
    }

    /// <summary>
    /// Fetches the address for the first looked-up parcel and reports on the UI thread when none is
    /// found.
    /// </summary>
    private async Task LoadAddressFromParcelAsync()
    {
        if (ParcelCollection == null)
        {
            NotificationHelper.ShowNotification("Parcel", "Parcel introuvable", Avalonia.Controls.Notifications.NotificationType.Error);
            return;
        }

        if (ParcelCollection.Count < 1)
            return;

        IsDownloadInProgress = true;

        var adresse = await _addressLookup.GetAddressFromParcelAsync(ParcelCollection[0]);

        if (adresse == null)
        {
            _ = Dispatcher.UIThread.InvokeAsync(() =>
            {
                NotificationHelper.ShowNotification("CERFA Adresse", "Adresse Introuvable",
                    Avalonia.Controls.Notifications.NotificationType.Error);
            });
            IsDownloadInProgress = false;
            return;
        }

        IsDownloadInProgress = false;
    }

    private async Task LoadGeoImage()
    {
        if (_currentCoordinatesCenter.Count < 2)
            return;

        MyLogger.LogInformation("Loading GeoImage");
        // Keeps a copy of the center and the scale used for this load.
        _lastCurrentCoordinatesCenter = _currentCoordinatesCenter.ToImmutableArray();
        _lastGeoScale = _currentGeoScale;

        NotificationHelper.ShowNotification("Image", "Telechargement ... ",
            Avalonia.Controls.Notifications.NotificationType.Information);

        // Every load uses a new service instance, which replaces and disposes the previous one
        // (left to its own read while that still downloads, as disposing waits for it). If its
        // settings fail to initialise, it is disposed and the current image and service stay.
        var geoImageCadastre = new GeoImageService();
        if (geoImageCadastre.InitSettings() == false)
        {
            geoImageCadastre.Dispose();
            return;
        }

        if (!IsDownloadInProgress) _geoImageCadastre.Dispose();
        _geoImageCadastre = geoImageCadastre;

        // The map type and the postal code set by the parcel lookup choose the source, and an
        // image is only downloaded when the dataset source opens.
        _geoImageCadastre.GetCadastreXml(_geoMapType, _currentPostalCode, null);
        if (_geoImageCadastre.OpenGeoPortalDatasetSource())
        {
            await LoadGeoImageAsync();
        }
    }
    
    /// <summary>
    /// Downloads the image for the current center and scale, then builds the bitmap and republishes
    /// the center.
    /// </summary>
    private async Task LoadGeoImageAsync()
    {
        IsDownloadInProgress = true;
        _geoImageCadastre.GeoCoordinatesCenter = _currentCoordinatesCenter;
        _geoImageCadastre.GeoScale = _currentGeoScale;

        GeoImageDownloadProgress = 0;
        var showDownloadCompleted = false;
        double? oldDownloadProgress = 0;
        // Progress reports a 0 to 1 fraction shown as a percentage; a fall such as 80 to 30 is
        // taken as a restarted download, which shows a slow server notice and later a completion
        // notice.
        var progress = new Progress<double>(value =>
        {
            GeoImageDownloadProgress = value * 100;

            if (GeoImageDownloadProgress < oldDownloadProgress)
            {
                showDownloadCompleted = true;
                NotificationHelper.ShowNotification("Geo Serveur Francais",
                    "Le téléchargement du cadastre depuis\nle serveur francais est lent.\nVeuillez patienter... ",
                    Avalonia.Controls.Notifications.NotificationType.Error);
            }

            oldDownloadProgress = GeoImageDownloadProgress;
        });

        await _geoImageCadastre.GetGeoImagesAsync(true, progress);

        // Attached only after the download, so readiness is signalled on the first layout pass
        // following the new image.
        GeoImageScrollViewer.LayoutUpdated += GeoImageScrollViewer_LayoutUpdated;

        if (_geoImageCadastre.GeoImageModel.Dataset != null)
            GeoImage = _geoImageCadastre.GeoImageModel.Dataset.CreateWriteableBitmap();

        CanvasCenterGeoPosition = new Dictionary<string, double>
        {
            { "Long", _currentCoordinatesCenter[0] },
            { "Lat", _currentCoordinatesCenter[1] }
        };

        // Clearing the progress and the download flag re-enables panning.
        GeoImageDownloadProgress = null;
        IsDownloadInProgress = false;
        if (showDownloadCompleted)
            NotificationHelper.ShowNotification("Cadastre", "Téléchargement terminé ",
                Avalonia.Controls.Notifications.NotificationType.Information);
    }

    private void GeoImageScrollViewer_LayoutUpdated(object sender, EventArgs e)
    {
        // Detaching first makes the handler run once per download.
        GeoImageScrollViewer.LayoutUpdated -= GeoImageScrollViewer_LayoutUpdated;

        IsCanvasReady = true;
        OnCanvasReadyEvent?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Renders a 548 by 594 pixel crop at 96 DPI, taken at the same offset CenterImage uses, so the
    /// saved picture matches the centered view.
    /// </summary>
    public void SaveMapAsImage(string outputFilePath)
    {
        var canvasSize = new PixelSize(548, 594); // Taille du canvas
        using var renderTarget =
            new RenderTargetBitmap(canvasSize, new Vector(96, 96));

        var ecart = (ViewGeoImage.Bounds.Width - GeoImageScrollViewer.Bounds.Width) / 2;
        var ecart2 = (ViewGeoImage.Bounds.Height - GeoImageScrollViewer.Bounds.Height) / 2;
        // With no image source, nothing is drawn and no file is created.
        if (ViewGeoImage.Source == null)
            return;

        using var context = renderTarget.CreateDrawingContext();
        context.DrawImage(ViewGeoImage.Source, new Rect(ecart, ecart2, 548, 594),
            new Rect(0, 0, 548, 594));

        // FileMode.Create overwrites any existing file at the path.
        using var fileStream = new FileStream(outputFilePath, FileMode.Create);
        renderTarget.Save(fileStream);
    }
}
