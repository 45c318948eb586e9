/*
 * A drawing canvas control that shows one view model's tools, holds the list of placed shapes and
 * picks which shape details panel is shown. The constructor takes a view model (the parameterless
 * one builds a view model with every tool visible), fetches its services from the Ioc container,
 * builds the two indicator ellipses and a LibVLC player, then loads the XAML before wiring the
 * canvas. New shapes go through AttachShape, which hands them the current scale factors, the
 * magnet threshold, the canvas and this view for cursor changes. The mode properties call their
 * change handlers only when the value really changes, while the pointer and log properties call
 * their update methods on every assignment. On each layout pass the canvas is scaled to fit the
 * container's height.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using LibVLCSharp.Avalonia;
using LibVLCSharp.Shared;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using BeltaBex.AvaloniaUtils.Models;
using BeltaBex.AvaloniaUtils.Models.IShapeModel.Interface;
using BeltaBex.AvaloniaUtils.Models.IShapeModel.Bases;
using BeltaBex.Interfaces;
using BeltaBex.AvaloniaUtils.Models.IShapeModel.Shapes;
using BeltaBex.Services;
using BeltaBex.Services.ApplicationConfiguration;
using BeltaBex.Services.ProjectManager;
using BeltaBex.Services.UserApplicationSetting;
using System;
using System.Collections.Generic;
using System.Linq;
using Avalonia.Input;
using Avalonia.Media;
using CommunityToolkit.Mvvm.DependencyInjection;

namespace CylaRix.Controls;

public partial class CanvasEldaNixView : UserControl, ICanvasControl
{
    #region Avalonia améliorations

    /// <summary>
    /// Backing fields for the private properties below, plus the scale factor that AttachShape
    /// hands to every new shape.
    /// </summary>
    private Point _currentMousePosition;
    private PointerPointProperties _currentMouseButton;
    private IShapes? _currentAboveShape;
    private double _scaleFactor;
    private int _magnetThreshold;
    private string? _currentDrawingLog;
    private readonly List<Control> _pointIndicators;
    private readonly List<string> _currentDrawingLogList;
    private bool _isShowShapePointsAreVisible;

    /// <summary>
    /// Registered as a styled property, so InitialGeoScale can be set from XAML or styles like any
    /// Avalonia property.
    /// </summary>
    private static readonly StyledProperty<string?> InitialGeoScaleProperty = AvaloniaProperty.Register<CanvasEldaNixView, string?>(
        nameof(InitialGeoScale));

    public string? InitialGeoScale
    {
        get => GetValue(InitialGeoScaleProperty);
        set => SetValue(InitialGeoScaleProperty, value);
    }

    #endregion

    // Constantes pour les seuils et valeurs par défaut
    private const int MagnetThresholdDefault = 10;
    /// <summary>
    /// Set once in the constructor and also used as DataContext, so XAML bindings and this
    /// code-behind share the same view model.
    /// </summary>
    private readonly CanvasEldaNixViewModel _canvasEldaNixViewModel;

    // Ajouter un contrôle pour afficher la vidéo
    private readonly VideoView _videoViewer;
    /// <summary>
    /// Player and LibVLC instance are created in the constructor, and the player is bound to that
    /// instance.
    /// </summary>
    private readonly MediaPlayer _mediaPlayer;
    private readonly LibVLC _libVlc;
    private Media? _currentMedia;

    // Collection pour stocker les formes
    private readonly List<IShapes> _shapeList;

    // État actuel
    private IShapes? _currentShape;

    // Indicateurs visuels
    private readonly Ellipse _selectionIndicator;
    private readonly Ellipse _closedIndicator;

    // Interaction states
    private InteractionMode _currentInteractionMode;
    private DrawingMode _currentDrawingMode;
    private ShapeMode _currentShapeMode;
    private ColorShapeItem _colorShapeItem;

    private ILogger<CanvasEldaNixView> _myLogger;

    // Load configuration settings
    public IAppConfiguration? AppConfiguration;

    // Services
    private EventAggregator _eventAggregator = null!;
    public IProjectManager? ProjectManager { get; }
    public IUserSettings? UserSettings { get; set; }

    #region Properties

    /// <summary>
    /// The setter calls UpdateCurrentMousePosition on every assignment, even when the new point
    /// equals the old one.
    /// </summary>
    private Point CurrentMousePosition //   Propriété pour CurrentMousePosition
    {
        get => _currentMousePosition;
        set
        {
            _currentMousePosition = value;
            UpdateCurrentMousePosition();
        }
    }

    private PointerPointProperties CurrentMouseButton //   Propriété pour CurrentMouseButton
    {
        get => _currentMouseButton;
        set
        {
            _currentMouseButton = value;

            UpdateCurrentMouseButton();
        }
    }

    private string CurrentDrawingLog //   Propriété pour CurrentDrawingLog
    {
        get => _currentDrawingLog;
        set
        {
            _currentDrawingLog = value;

            UpdateCurrentDrawingLog();
        }
    }

    /// <summary>
    /// Unlike the pointer properties, the three mode properties skip their change handler when the
    /// value is unchanged, so setting the same mode twice raises only one notification.
    /// </summary>
    private InteractionMode CurrentInteractionMode
    {
        get => _currentInteractionMode;
        set
        {
            if (_currentInteractionMode != value)
            {
                _currentInteractionMode = value;
                OnInteractionModeChanged();
            }
        }
    }

    private DrawingMode CurrentDrawingMode
    {
        get => _currentDrawingMode;
        set
        {
            if (_currentDrawingMode == value) return;
            _currentDrawingMode = value;
            OnDrawingModeChanged();
        }
    }

    private ShapeMode CurrentShapeMode
    {
        get => _currentShapeMode;
        set
        {
            if (_currentShapeMode == value) return;
            _currentShapeMode = value;
            OnShapeModeChanged();
        }
    }

    // Drawing variables
    private Dictionary<string, double> DrawingCanvasSize { get; set; }

    // Geographical Map
    private double GeoScaleFactor { get; set; }

    #endregion

    /// <summary>
    /// With every IsXxxIsVisible flag set to true, the designer and any parameterless creation get
    /// a canvas with all tools and panels shown.
    /// </summary>
    public CanvasEldaNixView() : this(new CanvasEldaNixViewModel
    {
        IsComboBoxGeoScaleIsVisible = true,
        IsComboBoxGeoMapTypeIsVisible = true,
        IsButtonPoolIsVisible = true,
        IsButtonZoneCouvertureIsVisible = true,
        IsButtonShapeLineIsVisible = true,
        IsButtonShapeShapePov = true,
        IsButtonShapeShapeRoseDesVents = true,
        IsButtonShapeShapeLimiteTerrain = true,
        IsButtonShapeRectangleIsVisible = true,
        IsButtonShapeEllipseIsVisible = true,
        IsButtonShapeClosedIsVisible = true,
        IsButtonShapeTextIsVisible = true,
        IsButtonImportImageIsVisible = true,
        IsButtonResetIsVisible = true,
        IsButtonCompletedIsVisible = true,
        IsToggleSwitchScaleIsVisible = true,
        IsToggleSwitchNaturalFloorIsVisible = true,
        IsButtonImportLorveRelImageIsVisible = true,
        IsImageListLorveRelIsVisible = true
    })
    {
    }

    /// <summary>
    /// Each DP page builds its own view model with the tools it shows, then this view around it.
    /// </summary>
    public CanvasEldaNixView(CanvasEldaNixViewModel canvasEldaNixViewModel)
    {
        // DataContext must be set before InitializeComponent so that the XAML bindings resolve
        // against this view model on first load.
        _canvasEldaNixViewModel = canvasEldaNixViewModel;
        DataContext = _canvasEldaNixViewModel;

        // Each service is required: if the Ioc container lacks any of them, construction stops
        // with an InvalidOperationException and no later line runs.
        _myLogger = Ioc.Default.GetService<ILogger<CanvasEldaNixView>>() ?? throw new InvalidOperationException("ILogger service not found.");
        AppConfiguration = Ioc.Default.GetService<IAppConfiguration>() ?? throw new InvalidOperationException("IAppConfiguration service not found.");
        ProjectManager = Ioc.Default.GetService<IProjectManager>() ?? throw new InvalidOperationException("IProjectManager service not found.");
        UserSettings = Ioc.Default.GetService<IUserSettings>() ?? throw new InvalidOperationException("IUserSettings service not found.");
        _eventAggregator = Ioc.Default.GetService<EventAggregator>() ?? throw new InvalidOperationException("EventAggregator service not found.");

        // The lists must exist before InitializeCanvas, because InitViewModel reads
        // _shapeList.Count.
        _shapeList = new List<IShapes>();
        _pointIndicators = new List<Control>();
        _currentDrawingLogList = new List<string>();
        DrawingCanvasSize = new Dictionary<string, double>();

        // Indicators: the pointer position while drawing, and the first point that closes a polygon
        _selectionIndicator = new Ellipse
        {
            Width = MagnetThresholdDefault, Height = MagnetThresholdDefault, ZIndex = 1500,
            Fill = new SolidColorBrush(Colors.BlueViolet), IsVisible = false, IsHitTestVisible = false
        };
        // Larger than the selection indicator (14 against 10) and not hit-testable, so it never
        // catches pointer events meant for the canvas.
        _closedIndicator = new Ellipse
        {
            Name = "PointIndicator", Width = 14, Height = 14, ZIndex = 1500,
            Fill = new SolidColorBrush(Colors.OrangeRed), IsVisible = false, IsHitTestVisible = false
        };
        // The field starts at the same value of 10 that sizes the selection indicator and fills
        // MagnetThresholdValue in InitializeCanvas.
        _magnetThreshold = MagnetThresholdDefault;

        _libVlc = new LibVLC();
        _mediaPlayer = new MediaPlayer(_libVlc);
        _videoViewer = new VideoView();

        // InitializeComponent loads the XAML that defines DrawingCanvas and the panels, so it has
        // to run before InitializeCanvas touches them.
        InitializeComponent();
        InitializeCanvas();

        // Together with the handler added in InitializeCanvas, LayoutUpdated ends up with two
        // subscribers: OnCanvasLayoutUpdated and CanvasEldaNixView_LayoutUpdated.
        Loaded += CanvasEldaNixView_Loaded;
        Unloaded += CanvasEldaNixView_Unloaded;
        LayoutUpdated += OnCanvasLayoutUpdated;
    }

    /// <summary>
    /// The shapes set their cursor on this view while the pointer is over their handles.
    /// </summary>
    public void SetCursor(StandardCursorType cursor, bool? overrideCursor = null) => DrawingCanvas.Cursor = new Cursor(cursor);

    /// <summary>
    /// Puts a new shape on the drawing canvas: AttachToCanvas adds its element and runs its
    /// OnShapeInit, and this view gives it its cursors.
    /// </summary>
    private T AttachShape<T>(T shape) where T : ShapeBase
    {
        // The factors are copied at attach time, so a shape keeps the values it was given even if
        // _scaleFactor or GeoScaleFactor change afterwards.
        shape.ScaleFactor = _scaleFactor;
        shape.GeoScaleFactor = GeoScaleFactor;
        shape.SetMagnetTreshold(_magnetThreshold);
        // Attach comes before SetCanvasControl, so the shape's element is already on DrawingCanvas
        // when it gains access to this view's cursor control.
        shape.AttachToCanvas(DrawingCanvas);
        shape.SetCanvasControl(this);
        return shape;
    }

    /// <summary>
    /// Hooks the five pointer events, sets _scaleFactor to 1/7 (about 0.143), fills the view model
    /// defaults, adds both indicators and resets the three modes. The modes are set last so their
    /// change handlers run after the indicators are on the canvas.
    /// </summary>
    private void InitializeCanvas()
    {
        DrawingCanvas.PointerPressed += Canvas_PointerPressed;
        DrawingCanvas.PointerMoved += Canvas_PointerMoved;
        DrawingCanvas.PointerReleased += Canvas_PointerReleased;
        DrawingCanvas.PointerExited += Canvas_PointerExited;
        DrawingCanvas.PointerEntered += Canvas_PointerEntered;

        // Initializes the scaling factor
        _scaleFactor = 1.0 / 7.0; // 7 meters long

        // Initializes viewModels
        InitViewModel();

        // Initializes grid and magnetism parameters
        _canvasEldaNixViewModel.MagnetThresholdValue = MagnetThresholdDefault;

        // Adds visual indicators
        DrawingCanvas.Children.Add(_selectionIndicator);
        DrawingCanvas.Children.Add(_closedIndicator);

        // Initializes the drawing mode
        CurrentInteractionMode = InteractionMode.None;
        // Each setter only fires its handler if the field did not already hold None.
        CurrentDrawingMode = DrawingMode.None;
        CurrentShapeMode = ShapeMode.None; // Assurez-vous que le ShapeMode est None au démarrage

        // Initializes the Size of the canvas
        LayoutUpdated += CanvasEldaNixView_LayoutUpdated;
    }

    /// <summary>
    /// Runs on every layout pass, so the canvas scale follows any change in the container's height.
    /// </summary>
    private void CanvasEldaNixView_LayoutUpdated(object? sender, EventArgs e)
    {
        ScaleCanvasToContainer();
    }

    private void ScaleCanvasToContainer()
    {
        // A zero height before the first layout would give a scale of zero, so the method waits
        // until the container has a real size.
        if (canvasContainer.Bounds.Height == 0) return;

        // The scale is set by height alone and the width follows it: with a container 600 high and
        // a canvas of 1600 by 1200, scale is 0.5 and the container width becomes 800.
        var scale = canvasContainer.Bounds.Height / _canvasEldaNixViewModel.CanvasSizeHeight;
        DrawingCanvas.RenderTransform = new MatrixTransform(Matrix.CreateScale(scale, scale));
        canvasContainer.Width = _canvasEldaNixViewModel.CanvasSizeWidth * scale;
    }

    /// <summary>
    /// The canvas holds at most one pool: a second request selects the existing one instead of
    /// adding another. Nothing is created while the project has no geo position.
    /// </summary>
    private void AddSwimmingPool()
    {
        // Check if the object already exists in the _shapeList
        var existingSwimmingPool = _shapeList.Where(s => s is PoolShape).FirstOrDefault();

        // If the object exists, select it and exit method
        if (existingSwimmingPool != null)
        {
            SetSelectedShape(existingSwimmingPool);
            return;
        }

        // CheckIf curentGeoposition dont exists
        if (ProjectManager.CurrentProject.CurrentGeoPosition.Any() == false) return;

        // Initialise the swimming pool shape
        PoolShape shape = AttachShape(new PoolShape());
        // The pool is drawn at scale 1 and is only visible on the DP2 layer.
        shape.SetProjectManager(ProjectManager);
        shape.SetScale(1);

        // Set swimming pool visibility at the DP2 layer
        shape.ViewVisibility.Add("DP2");
        // The drawable element is on the canvas (AttachShape) before redrawing and positioning so
        // that the shape has a visual to update.
        shape.Redraw();
        // It is listed before SetPosition, so the centred position is what
        // SaveCanvasShapeIntoProject writes to the project.
        _shapeList.Add(shape);

        // Set position in the canvas center
        shape.SetPosition(new Point(DrawingCanvas.Bounds.Width / 2.0, DrawingCanvas.Bounds.Height / 2));

        // Select the new swimming pool
        SetSelectedShape(shape);

        // Save to project
        SaveCanvasShapeIntoProject();

        // The log message is set only when a new pool is created, not when an existing one is
        // re-selected.
        CurrentDrawingLog = "Swimming pool added";
    }


    /// <summary>
    /// Resets the shape editing fields to their defaults: a transparent fill, a black stroke of
    /// thickness 2, no dash, no rotation and an empty name.
    /// </summary>
    private void InitViewModel()
    {
        _canvasEldaNixViewModel.DebugShapeNumber = $"{_shapeList.Count}";

        _canvasEldaNixViewModel.IsFillColorIsVisible = false;
        _canvasEldaNixViewModel.IsShapeMeasurementIsVisible = true;
        _canvasEldaNixViewModel.IsShapeRotationIsVisible = false;
        _canvasEldaNixViewModel.IsShapeTextIsVisible = false;
        _canvasEldaNixViewModel.IsShapeStrokeThicknessIsVisible = false;
        _canvasEldaNixViewModel.IsShapeStrokeDashArrayIsVisible = false;
        _canvasEldaNixViewModel.IsShapeStrokeDashArrayIsVisible = false;

        _canvasEldaNixViewModel.ShapeFillColor = Colors.Transparent;
        _canvasEldaNixViewModel.ShapeName = string.Empty;
        _canvasEldaNixViewModel.ShapeStrokeColor = Colors.Black;
        _canvasEldaNixViewModel.StrokeDashArray = 0;
        _canvasEldaNixViewModel.StrokeThickness = 2;
        _canvasEldaNixViewModel.RotationValue = 0;
        _canvasEldaNixViewModel.ShapeSize = 0;

        // The palette has six brushes: a fully transparent white (alpha 0), then opaque red, light
        // green (100, 255, 100), blue, grey (100, 100, 100) and black.
        _canvasEldaNixViewModel.ShapeAvailableColors = new List<SolidColorBrush>
        {
            new(Color.FromArgb(0, 0xff, 0xff, 0xff)),
            new(Color.FromArgb(255, 0xff, 0, 0)),
            new(Color.FromArgb(255, 100, 0xff, 100)),
            new(Color.FromArgb(255, 0, 0, 0xff)),
            new(Color.FromArgb(255, 100, 100, 100)),
            new(Color.FromArgb(255, 0, 0, 0))
        };
    }


    /// <summary>
    /// The panel can be chosen by an explicit shape name, by the current drawing mode or by the
    /// type of the current shape, and in every case all child panels are hidden first so at most
    /// one stays visible.
    /// </summary>
    private void UpdateShapeDetailsPanel(string? shapeName = null)
    {
        // The check stops the method if the named panel is not yet available.
        if (shapeDetailsPanel == null) return;
        // Masque tous les contrôles par défaut
        foreach (var control in shapeDetailsPanel.Children)
        {
            control.IsVisible = false;
        }

        // Case of DP6, DP7 and DP8
        if (
            _canvasEldaNixViewModel.CurrentView == "DP6" ||
            _canvasEldaNixViewModel.CurrentView == "DP7" ||
            _canvasEldaNixViewModel.CurrentView == "DP8")
        {
            // On the DP6, DP7 and DP8 views only the text panel is ever shown, whatever the shape
            // or the mode.
            shapeDetailsText.IsVisible = true;

            return;
        }

        // If shapeName is not null, shows the panel depending on its type
        if (shapeName != null)
        {
            // A name that matches none of these cases leaves every panel hidden.
            switch (shapeName)
            {
                case "ZoneCouverture":
                    shapeDetailsZone.IsVisible = true;
                    break;
                case "TextBlockShape":
                    shapeDetailsText.IsVisible = true;
                    break;
                case "RoseDesVentsShape":
                    shapeDetailsRoseDesVents.IsVisible = true;
                    break;
                case "PoolShape":
                    shapeDetailsPool.IsVisible = true;
                    break;
            }
        }
        else
        {
            // shows the panel depending on its type
            StackPanel? visibleControl = null;
            // The drawing mode gives a first choice, then the switch on _currentShape below
            // overrides it when the shape type matches. For example, Line mode with a selected
            // PoolShape shows the pool panel.
            switch (CurrentDrawingMode)
            {
                case DrawingMode.Pool:
                    visibleControl = shapeDetailsPool;
                    break;
                case DrawingMode.Line:
                    visibleControl = shapeDetailsLine;
                    break;
                case DrawingMode.LineDp3:
                    visibleControl = ShapeDetailsDp3Line;
                    break;
                case DrawingMode.Ellipse:
                    visibleControl = shapeDetailsZone;
                    break;
                case DrawingMode.TextBlock:
                    visibleControl = shapeDetailsText;
                    break;
                case DrawingMode.Polygon:
                    visibleControl = shapeDetailsSurface;
                    break;
                case DrawingMode.Rectangle:
                    visibleControl = shapeDetailsRectangle;
                    break;
                case DrawingMode.TerrainLimits:
                    visibleControl = shapeDetailsTerrainLimits;
                    break;
                case DrawingMode.PointOfView:
                    visibleControl = shapeDetailsPOV;
                    break;
                case DrawingMode.RoseDesVents:
                    visibleControl = shapeDetailsRoseDesVents;
                    break;
            }

            // When no shape is current or its type is not listed here, the choice made from the
            // drawing mode stays.
            switch (_currentShape)
            {
                case PoolShape:
                    visibleControl = shapeDetailsPool;
                    break;
                case ZoneShape:
                    visibleControl = shapeDetailsZone;
                    break;
                case TextBlockShape:
                    visibleControl = shapeDetailsText;
                    break;
                case LineShape:
                    visibleControl = shapeDetailsLine;
                    break;
                case PolygonShape:
                    visibleControl = shapeDetailsSurface;
                    break;
                case RectangleShape:
                    visibleControl = shapeDetailsRectangle;
                    break;
                case TerrainLimitsShape:
                    visibleControl = shapeDetailsTerrainLimits;
                    break;
                case PointOfViewShape:
                    visibleControl = shapeDetailsPOV;
                    break;
                case RoseDesVentsShape:
                    visibleControl = shapeDetailsRoseDesVents;
                    break;
            }

            // Affiche le panel correspondant
            if (visibleControl != null)
            {
                visibleControl.IsVisible = true;
            }

            // The log is only updated on this branch, not when the panel was chosen by shapeName
            // or by the DP6 to DP8 case.
            CurrentDrawingLog = "Shape details right panel changed";
        }
    }
}
