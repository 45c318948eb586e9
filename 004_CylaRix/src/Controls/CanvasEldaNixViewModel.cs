using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.DependencyInjection;
using CommunityToolkit.Mvvm.Input;
using BeltaBex.Helpers;
using BeltaBex.Models.LorveRelImage;
using BeltaBex.Services.ApplicationConfiguration;
using BeltaBex.Services.ProjectManager;
using BeltaBex.Tools;

namespace CylaRix.Controls;

/// <summary>
/// State of one CanvasEldaNixView: which tools each DP page shows, the selected shape's values,
/// the map scale and type, the background image and, on DP6, the list of RentaRa images.
/// </summary>
public partial class CanvasEldaNixViewModel : ObservableObject
{
    private IProjectManager ProjectManager { get; } = Ioc.Default.GetService<IProjectManager>()
                                                      ?? throw new InvalidOperationException("IProjectManager service not found.");

    private IAppConfiguration AppConfiguration { get; } = Ioc.Default.GetService<IAppConfiguration>()
                                                          ?? throw new InvalidOperationException("IAppConfiguration service not found.");

    /// <summary>
    /// One-based index into GeoMapTypes, set by the DP pages that draw on a given map type.
    /// </summary>
    public int CurrentGeoMapType = 1;

    // Tools shown by each DP page
    [ObservableProperty] private bool _isComboBoxGeoScaleIsVisible;
    [ObservableProperty] private bool _isComboBoxGeoMapTypeIsVisible;
    [ObservableProperty] private bool _isButtonPoolIsVisible;
    [ObservableProperty] private bool _isButtonZoneCouvertureIsVisible;
    [ObservableProperty] private bool _isButtonShapeLineIsVisible;
    [ObservableProperty] private bool _isButtonShapeShapePov;
    [ObservableProperty] private bool _isButtonShapeShapeRoseDesVents;
    [ObservableProperty] private bool _isButtonShapeShapeLimiteTerrain;
    [ObservableProperty] private bool _isButtonShapeRectangleIsVisible;
    [ObservableProperty] private bool _isButtonShapeEllipseIsVisible;
    [ObservableProperty] private bool _isButtonShapeClosedIsVisible;
    [ObservableProperty] private bool _isButtonShapeTextIsVisible;
    [ObservableProperty] private bool _isButtonImportImageIsVisible;
    [ObservableProperty] private bool _isButtonResetIsVisible;
    [ObservableProperty] private bool _isButtonCompletedIsVisible;
    [ObservableProperty] private bool _isToggleSwitchScaleIsVisible;
    [ObservableProperty] private bool _isToggleSwitchNaturalFloorIsVisible;
    [ObservableProperty] private bool _isToggleSwitchImageLorveRelIsVisible;
    [ObservableProperty] private bool _isToggleSwitchImageLorveRelIsChecked;
    [ObservableProperty] private bool _isButtonImportLorveRelImageIsVisible;
    [ObservableProperty] private bool _isImageListLorveRelIsVisible;

    // Canvas
    [ObservableProperty] private string _initialCanvasMode = CanvasEldaNixView.CanvasModes.GEOMAP;
    [ObservableProperty] private string _currentView = string.Empty;
    [ObservableProperty] private double _canvasSizeWidth = CanvasEldaNixView.CanvasModes.GEOMAP_WIDTH;
    [ObservableProperty] private double _canvasSizeHeight = CanvasEldaNixView.CanvasModes.GEOMAP_HEIGHT;
    [ObservableProperty] private Bitmap? _canvasBackgroundImage;

    // Map
    /// <summary>
    /// Scale denominator used when the project holds no scale for this view, e.g. 300 gives "1/300".
    /// </summary>
    [ObservableProperty] private int _currentGeoScale = 500;
    [ObservableProperty] private ObservableCollection<string> _geoScales = new();
    [ObservableProperty] private string? _selectedGeoScale;
    [ObservableProperty] private List<string> _geoMapTypes = new() { "Cadastre", "Satellite" };
    [ObservableProperty] private string? _selectedGeoMapType;

    // Selected shape
    [ObservableProperty] private string _shapeName = string.Empty;
    [ObservableProperty] private string _aboveShapeName = string.Empty;
    [ObservableProperty] private Color _shapeFillColor = Colors.Transparent;
    [ObservableProperty] private Color _shapeStrokeColor = Colors.Black;
    [ObservableProperty] private List<SolidColorBrush> _shapeAvailableColors = new();
    [ObservableProperty] private double _strokeDashArray;
    [ObservableProperty] private double _strokeThickness = 2;
    [ObservableProperty] private double _strokeFillTransparency;
    [ObservableProperty] private double _backgroundTransparency;
    [ObservableProperty] private int _rotationValue;
    [ObservableProperty] private double _shapeSize;
    [ObservableProperty] private double _shapeSizeRoseDesVents;
    [ObservableProperty] private double _poolScale = 1;
    [ObservableProperty] private double _diameter;
    [ObservableProperty] private double _fontSize = 14;
    [ObservableProperty] private string _text = string.Empty;
    [ObservableProperty] private string? _footerText;
    [ObservableProperty] private string _infoText = string.Empty;
    [ObservableProperty] private bool _isAutoInfoTextOn;
    [ObservableProperty] private double _magnetThresholdValue;
    [ObservableProperty] private bool _isFillColorIsVisible;
    [ObservableProperty] private bool _isShapeMeasurementIsVisible;
    [ObservableProperty] private bool _isShapeRotationIsVisible;
    [ObservableProperty] private bool _isShapeTextIsVisible;
    [ObservableProperty] private bool _isShapeStrokeThicknessIsVisible;
    [ObservableProperty] private bool _isShapeStrokeDashArrayIsVisible;

    // RentaRa images (DP6)
    [ObservableProperty] private ObservableCollection<RentaRaImageModel> _rentaRaImages = new();
    [ObservableProperty] private RentaRaImageModel? _selectedRentaRaImage;

    // Debug
    [ObservableProperty] private string _debugShapeNumber = string.Empty;
    [ObservableProperty] private string _debugLogText = string.Empty;
    [ObservableProperty] private string _debugInteractionMode = string.Empty;
    [ObservableProperty] private string _debugDrawingMode = string.Empty;
    [ObservableProperty] private string _debugShapeMode = string.Empty;
    [ObservableProperty] private string _debugMousePosition = string.Empty;
    [ObservableProperty] private string _debugMouseCanvas = string.Empty;
    [ObservableProperty] private bool _isMouseLClicked;
    [ObservableProperty] private bool _isMouseRClicked;

    public CanvasEldaNixViewModel()
    {
        _geoScales = new ObservableCollection<string>(AppConfiguration.AppsConfig.MapScales);
    }

    public void OnNavigatedTo(object? arg = null)
    {
    }

    public void OnNavigatedFrom()
    {
    }

    /// <summary>
    /// Selects a "1/N" scale and keeps N in the project for the current view.
    /// </summary>
    public void SetGeoScale(string value)
    {
        SelectedGeoScale = value;
        ProjectManager.CurrentProject.ViewGeoScales[CurrentView] = int.Parse(value.Split("/")[1]);
        ProjectManager.NotifyProjectStateChanged();
    }

    /// <summary>
    /// Selects a map type and keeps it in the project for the current view.
    /// </summary>
    public void SetGeoMapType(string value)
    {
        SelectedGeoMapType = value;
        ProjectManager.CurrentProject.ViewGeoMapTypes[CurrentView] = value;
    }

    /// <summary>
    /// Shows the image at the path as the canvas background; a null or missing path clears it.
    /// </summary>
    public void UpdateCanvasBackgroundImage(string? imagePath)
    {
        CanvasBackgroundImage = imagePath is not null && File.Exists(imagePath)
            ? ImageHelper.MagickImageToAvaloniaBitmap(imagePath)
            : null;
    }

    /// <summary>
    /// Adds an image of the current view to the list and to the project, and selects it. The
    /// default image (the RentaRa 3D render) is named after the view, others after their file.
    /// </summary>
    public void CreateNewLorveRelImage(string imagePath, bool isDefaultImage)
    {
        var image = new RentaRaImageModel
        {
            Id = Guid.NewGuid().ToString(),
            CurrentView = CurrentView,
            FooterImageName = isDefaultImage ? CurrentView + " Image RentaRa 3D" : Path.GetFileNameWithoutExtension(imagePath),
            FooterImage = ImageHelper.MagickImageToAvaloniaBitmap(imagePath),
            ImageFilepath = imagePath,
            IsRentaRaImage = isDefaultImage
        };
        RentaRaImages.Add(image);
        ProjectManager.CurrentProject.LorveRelImageList.Add(new RentaRaImageDTO
        {
            Id = image.Id,
            CurrentView = image.CurrentView,
            IsRentaRaImage = image.IsRentaRaImage,
            ImageName = image.FooterImageName,
            ImageFilePath = image.ImageFilepath
        });
        SelectedRentaRaImage = image;
        ProjectManager.NotifyProjectStateChanged();
    }

    /// <summary>
    /// Removes the image from the list and from the project.
    /// </summary>
    public void DeleteRentaRaImageFromList(RentaRaImageModel image)
    {
        RentaRaImages.Remove(image);
        ProjectManager.CurrentProject.LorveRelImageList.RemoveAll(dto => dto.Id == image.Id);
        if (SelectedRentaRaImage == image)
            SelectedRentaRaImage = RentaRaImages.FirstOrDefault();
        ProjectManager.NotifyProjectStateChanged();
    }

    [RelayCommand]
    private void DeleteRentaRaImage(RentaRaImageModel image) => DeleteRentaRaImageFromList(image);

    /// <summary>
    /// DP6: adds an image chosen with the file picker to the list; cancelling adds nothing.
    /// </summary>
    [RelayCommand]
    private async Task ImportLorveRelImage()
    {
        var imagePath = await PickerSelector.FileImagePickerSelector().ConfigureAwait(true);
        if (File.Exists(imagePath))
            CreateNewLorveRelImage(imagePath, isDefaultImage: false);
    }

    partial void OnSelectedRentaRaImageChanged(RentaRaImageModel? value)
    {
        UpdateCanvasBackgroundImage(value?.ImageFilepath);
    }
}
