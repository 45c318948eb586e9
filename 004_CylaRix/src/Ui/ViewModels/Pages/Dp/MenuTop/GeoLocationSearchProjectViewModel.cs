/*
 * Locates a project by cadastral parcel and shows a map image around it. Entering a five-character
 * postal code loads candidate towns, and choosing a town splits its city code into department and
 * municipality codes. The search command then validates the inputs and queries the parcel list.
 * When exactly one parcel comes back, its coordinates, parcel data and a coverage-zone position
 * are written into the current project, the project address is looked up from the parcel, and an
 * image is downloaded around the coordinates at the selected scale. Dragging the image turns a
 * pixel offset into new longitude/latitude through the dataset's geotransform and downloads again.
 * On navigation, fields are reloaded from the project while _isLoadViewModelDataInProgress keeps
 * the change handlers from starting lookups or downloads.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Controls.Notifications;
using Avalonia.Media.Imaging;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.DependencyInjection;
using CommunityToolkit.Mvvm.Input;
using DynamicData;
using DynamicData.Aggregation;
using DynamicData.Binding;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using BeltaBex.AvaloniaUtils.Models.IShapeModel.Shapes;
using BeltaBex.Helpers;
using BeltaBex.Models.Address;
using BeltaBex.Models.Parcel;
using BeltaBex.Services.AddressLookup;
using BeltaBex.Services.ApplicationConfiguration;
using BeltaBex.Services.GeoImage;
using BeltaBex.Services.ProjectManager;


namespace CylaRix.Ui.ViewModels.Pages.Dp.MenuTop;

[RegisterViewModel(ServiceLifetime.Singleton)]
public partial class GeoLocationSearchProjectViewModel : ViewModelBase, IHeaderedViewModel
{
    /// <summary>
    /// MoveGeoCoordinatesCenter reads this canvas's Bounds for logging, and the setter raises
    /// change notification through SetProperty.
    /// </summary>
    public Canvas GeoImageCanvas
    {
        get => _geoImageCanvas;
        set => SetProperty(ref _geoImageCanvas, value);
    }

    #region Local Service

    /// <summary>
    /// These field initializers run before the constructor body, so _appConfiguration is usable
    /// there; a missing registration makes construction throw InvalidOperationException.
    /// </summary>
    private readonly ILogger<GeoLocationSearchProjectViewModel> _myLogger =
        Ioc.Default.GetService<ILogger<GeoLocationSearchProjectViewModel>>() ??
        throw new InvalidOperationException("ILogger service not found.");

    private readonly IProjectManager _projectManager =
        Ioc.Default.GetService<IProjectManager>() ??
        throw new InvalidOperationException("IProjectManager service not found.");

    private readonly IAddressLookup _addressLookup =
        Ioc.Default.GetService<IAddressLookup>() ??
        throw new InvalidOperationException("IAddressLockup service not found.");

    private readonly IAppConfiguration _appConfiguration =
        Ioc.Default.GetService<IAppConfiguration>() ??
        throw new InvalidOperationException("Configuration service not found.");

    #endregion

    /// <summary>
    /// Null when no download or lookup is running, 0 to 100 while one runs; LoadGeoImage checks it
    /// before disposing the previous image service.
    /// </summary>
    [ObservableProperty] private double? _downloadProgress;
    [ObservableProperty] private string _addressNumber;
    [ObservableProperty] private bool _isByAddressSearchChecked;
    [ObservableProperty] private string _searchAddress;
    [ObservableProperty] private AddressModel _currentAddress;
    [ObservableProperty] private ObservableCollection<AddressModel> _addressCollection;

    [ObservableProperty] private string _departmentCode;
    [ObservableProperty] private string _municipalityCode;

    /// <summary>
    /// Holds the department code followed by the municipality code, not the typed postal code:
    /// citycode "75056" gives "75" + "056" = "75056". It is passed to GetCadastreXml.
    /// </summary>
    private string _currentPostalCode;

    [ObservableProperty] private string _parcelPostalCodeInput;
    [ObservableProperty] private string _parcelSection;
    [ObservableProperty] private string _parcelNumber;
    [ObservableProperty] private string _parcelSheet;
    [ObservableProperty] private string _parcelTownInput;
    [ObservableProperty] private AddressModel _parcelTownSelected;
    [ObservableProperty] private ObservableCollection<AddressModel> _parcelTownCollection;
    [ObservableProperty] private bool _parcelIsTownDropDownSelectorOpen;
    [ObservableProperty] private bool _parcelIsTownSelectorIsVisible;
    [ObservableProperty] private ObservableCollection<ParcelModel> _parcelCollection;

    [ObservableProperty] private ObservableCollection<string> _geoScales;
    /// <summary>
    /// The default matches _currentGeoScale = 500; OnSelectedGeoScaleChanged parses the part after
    /// the slash.
    /// </summary>
    [ObservableProperty] private string _selectedGeoScale = "1/500";
    [ObservableProperty] private AddressModel _projectAddress;
    [ObservableProperty] private Bitmap _geoImage;
    [ObservableProperty] private double _geoCurrentPositionLatitude;
    [ObservableProperty] private double _geoCurrentPositionLongitude;

    [ObservableProperty] private IDictionary<string, bool> _completedViewStatuses;
    [ObservableProperty] private bool _isResidencePrincipal;


    /// <summary>
    /// The scale denominator used for downloads and saved on the project as CurrentGeoScale.
    /// </summary>
    private int _currentGeoScale = 500;
    private Canvas _geoImageCanvas = new();
    private GeoImageService _geoImageCadastre = new();
    /// <summary>
    /// Longitude at index 0, latitude at index 1, the same order as the parcel geometry; fewer than
    /// two values means there is no position, and LoadGeoImage does nothing.
    /// </summary>
    private List<double> _currentCoordinatesCenter = new();
    /// <summary>
    /// A single source for the whole lifetime, so once cancelled it stays cancelled.
    /// </summary>
    private readonly CancellationTokenSource _cancellationTokenSourceGeoImageLoading = new();

    /// <summary>
    /// Rebuilt by OnParcelCollectionChanged each time ParcelCollection is replaced, so a view bound
    /// to it gets a new observable then.
    /// </summary>
    [ObservableProperty] private IObservable<double> _surfaceTotal;
    
    /// <summary>
    /// While true, the parcel, town and scale change handlers skip their lookups and downloads.
    /// </summary>
    private bool _isLoadViewModelDataInProgress;

    /// <summary>
    /// The center and scale of the last download started; LoadGeoImage skips a new one when both
    /// match and an image is shown.
    /// </summary>
    private IEnumerable<double> _lastCurrentCoordinatesCenter;
    private int? _lastGeoScale;


    /// <summary>
    /// String fields start empty so the Length checks in SearchParcel and
    /// OnParcelPostalCodeInputChanged work before any input.
    /// </summary>
    public GeoLocationSearchProjectViewModel()
    {
        
        _geoScales = new ObservableCollection<string>(_appConfiguration.AppsConfig.MapScales);

        _currentPostalCode = string.Empty;
        _addressNumber = string.Empty;
        _parcelTownSelected = new AddressModel();
        _parcelCollection = new ObservableCollection<ParcelModel>();
        _parcelTownCollection = new ObservableCollection<AddressModel>();
        _parcelIsTownSelectorIsVisible = false;
        _parcelPostalCodeInput = string.Empty;
        _parcelTownInput = string.Empty;
        _departmentCode = string.Empty;
        _parcelSection = string.Empty;
        _parcelSheet = string.Empty;
        _parcelNumber = string.Empty;
        _municipalityCode = string.Empty;
        ProjectAddress = new AddressModel();
    }

    #region Parcel

    /// <summary>
    /// Generates SearchParcelCommand. Checks run in order (postal code of at least 5 characters,
    /// section of at least 2, non-blank town, non-blank number), and the first failure shows its
    /// notification and stops the search.
    /// </summary>
    [RelayCommand]
    private async Task SearchParcel()
    {
        if(_isLoadViewModelDataInProgress) return; // Need to stop ! Selectors should not be used !
        if (ParcelPostalCodeInput.Length < 5)
        {
            _myLogger.LogInformation("Parcel Search wrong Postal Code: {code}", ParcelPostalCodeInput);
            NotificationHelper.ShowNotification("Parcelle - Code Postal", "Invalide. Entrez les 5 chiffres du code postal desirez.", NotificationType.Error);
            return;
        }

        if (ParcelSection.Length < 2)
        {
            _myLogger.LogInformation("Parcel Search wrong Section: {section}", ParcelSection);
            NotificationHelper.ShowNotification("Parcelle - Section", "Invalide. Entrez les 2 chiffres la section desirez", NotificationType.Error);
            return;
        }

        // Spaces are removed first, so the single-space placeholder set by LoadAddressAsync still
        // counts as no town chosen.
        if (ParcelTownInput.Replace(" ", "").Length == 0)
        {
            _myLogger.LogInformation("Parcel Search wrong selected Town: {town}", ParcelTownInput);
            NotificationHelper.ShowNotification("Parcelle - Commune", "Invalide. Selectionez la commune desirez", NotificationType.Error);
            return;
        }

        if (ParcelNumber.Replace(" ", "").Length == 0)
        {
            _myLogger.LogInformation("Parcel Search wrong Parcel Number: {parcel}", ParcelNumber);
            NotificationHelper.ShowNotification("Parcelle - Parcelle", "Invalide. Entrez un numero de parcelle.", NotificationType.Error);
            return;
        }

        NotificationHelper.ShowNotification("Parcelle", "Recherche en cours", NotificationType.Information);

        // Left-pads short numbers with zeros, for example "12" becomes "0012"; numbers of four or
        // more characters stay as typed.
        if (ParcelNumber.Length < 4) ParcelNumber = ParcelNumber.PadLeft(4, '0');
        
        
        await LoadParcelAsync();
    }
    /// <summary>
    /// Replaces the town list for the typed postal code and opens the selector; a null result only
    /// shows a warning and leaves the previous list in place.
    /// </summary>
    private async Task LoadAddressAsync()
    {
        var data = await _addressLookup.GetTownListFromPostalCodeAsync(ParcelPostalCodeInput);

        if (data == null)
        {
            NotificationHelper.ShowNotification("Commune", "Impossible de trouver une commune avec votre code postal " + ParcelPostalCodeInput, NotificationType.Warning);
            return;
        }

        ParcelTownCollection = new ObservableCollection<AddressModel>(data);
        ParcelIsTownSelectorIsVisible = true;
        // A single space, which SearchParcel treats as empty until OnParcelTownSelectedChanged
        // writes the city name.
        ParcelTownInput = " ";
        ParcelIsTownDropDownSelectorOpen = true;
    }

    private async Task LoadParcelAsync()
    {
        ParcelCollection = new ObservableCollection<ParcelModel>(await _addressLookup.GetGeoPortalParcelListAsync(MunicipalityCode, DepartmentCode, ParcelSection, ParcelNumber, ParcelSheet));

        // The first parcel is marked selected before the count check, so SurfaceTotal includes it
        // even when the search fails below.
        var parcelSelected = ParcelCollection.FirstOrDefault();
        if (parcelSelected != null) parcelSelected.IsSelected = true;

        // Zero parcels and several parcels both end here, and the project is left unchanged.
        if (ParcelCollection.Count != 1)
        {
            NotificationHelper.ShowNotification("Parcel", "Parcel introuvable", NotificationType.Error);
            return;
        }

        _currentCoordinatesCenter = ParcelCollection[0].Parcel.geometry.coordinates;

        if (ParcelTownCollection != null)
        {
            // Saves postal code, city, section, number and the town list so LoadViewModelData can
            // restore the selectors later.
            _projectManager.CurrentProject.ParcelPosition = new ParcelPosition(ParcelPostalCodeInput, ParcelTownSelected.Address.properties.city, ParcelSection, ParcelNumber, ParcelTownCollection.ToList());
        }
        _projectManager.CurrentProject.ParcelList = [.. ParcelCollection];
        _projectManager.CurrentProject.CurrentGeoPosition = _currentCoordinatesCenter;
        _projectManager.CurrentProject.SelectedParcel = ParcelCollection[0];

        // Reuses the project's shape named "ZoneCouverture" or adds a new one, then stores the
        // position on it with index 1 as "Lat" and index 0 as "Long".
        var zoneCouverture = _projectManager.CurrentProject.ShapeList.FirstOrDefault(p => p.ShapeName == "ZoneCouverture");
        if (zoneCouverture == null)
        {
            zoneCouverture = new ZoneShape().ConvertToDTO();
            _projectManager.CurrentProject.ShapeList.Add(zoneCouverture);
        }

        var geoPosition = new Dictionary<string, double>
        {
            { "Lat", _projectManager.CurrentProject.CurrentGeoPosition[1] },
            { "Long", _projectManager.CurrentProject.CurrentGeoPosition[0] }
        };
        zoneCouverture.GeoPosition = geoPosition;

        _projectManager.NotifyProjectStateChanged();

        // The address lookup finishes before the image download starts.
        await RunParcelTasksAsync();
        await LoadGeoImage();
    }
    #endregion

    #region Urbanisme

    /// <summary>
    /// Cancels the shared token source; the cancel cannot be undone.
    /// </summary>
    public void StopLoadingGeoImage()
    {
        _cancellationTokenSourceGeoImageLoading?.Cancel();
    }

    private async Task LoadGeoImage()
    {
        // Without at least two coordinates there is nothing to center on.
        if (_currentCoordinatesCenter.Count < 2) return;


        if (GeoImage != null && _lastCurrentCoordinatesCenter != null &&
            _lastGeoScale != null &&
            _lastCurrentCoordinatesCenter.SequenceEqual(_currentCoordinatesCenter) &&
            _lastGeoScale == _currentGeoScale) return;

        // ToImmutableArray copies the values, so the later SequenceEqual compares against this
        // center even after _currentCoordinatesCenter is reassigned.
        _lastCurrentCoordinatesCenter = _currentCoordinatesCenter.ToImmutableArray();
        _lastGeoScale = _currentGeoScale;


        _myLogger.LogInformation("Parcel Coordinates: long:{long}/lat:{lat}",
            _currentCoordinatesCenter[0],
            _currentCoordinatesCenter[1]);
        NotificationHelper.ShowNotification("Image", "Telechargement ... ", NotificationType.Information);

        // The previous service is released, unless its download still runs (disposing waits for it).
        if (DownloadProgress == null) _geoImageCadastre.Dispose();
        _geoImageCadastre = new GeoImageService();
        // If settings cannot be initialized, the new service is disposed and no image is
        // requested; _lastCurrentCoordinatesCenter and _lastGeoScale are already updated at this
        // point.
        if (!_geoImageCadastre.InitSettings())
        {
            _geoImageCadastre.Dispose();
            return;
        }

        // Passes the combined department and municipality code before the dataset source is
        // opened.
        _geoImageCadastre.GetCadastreXml(1, _currentPostalCode, null);

        // The download runs only when the dataset source opens.
        if (_geoImageCadastre.OpenGeoPortalDatasetSource()) await LoadGeoImageAsync();
    }


    /// <summary>
    /// DownloadProgress stays non-null during the address lookup, so a LoadGeoImage started
    /// meanwhile, such as from a scale change, does not dispose the current service.
    /// </summary>
    private async Task RunParcelTasksAsync()
    {
        DownloadProgress = 0;
        await LoadAddressFromParcelAsync();
        _projectManager.NotifyProjectStateChanged();
        DownloadProgress = null;
    }

    /// <summary>
    /// Only the first parcel is used. A null result shows an error and leaves ProjectAddress and
    /// the project address unchanged.
    /// </summary>
    private async Task LoadAddressFromParcelAsync()
    {
        if (ParcelCollection.Count < 1) return;

        var address = await _addressLookup.GetAddressFromParcelAsync(ParcelCollection[0]);

        if (address == null)
        {
            NotificationHelper.ShowNotification("CERFA Adresse", "Adresse Introuvable", NotificationType.Error);
            return;
        }


        NotificationHelper.ShowNotification("CERFA Adresse", "Une adresse CERFA a été trouvée", NotificationType.Information);
        // Writes the project's address and the bound property in one assignment.
        ProjectAddress = _projectManager.CurrentProject.Address = address;
    }

    /// <summary>
    /// Uses whichever service is current without the duplicate check done in LoadGeoImage. It also
    /// saves the center as the project's position before downloading.
    /// </summary>
    private async Task LoadGeoImageAsync()
    {
        _myLogger.LogInformation("Download new Geo Image");
        _geoImageCadastre.GeoCoordinatesCenter = _currentCoordinatesCenter;

        _projectManager.CurrentProject.CurrentGeoPosition = _currentCoordinatesCenter;
        _projectManager.NotifyProjectStateChanged();

        _geoImageCadastre.GeoScale = _currentGeoScale;

        DownloadProgress = 0;

        // The service reports fractions, and this scales them to percent, so 0.25 shows as 25.
        // Progress<T> posts each report through the synchronization context captured when it is
        // created.
        var downloadProgress = new Progress<double>(value => { DownloadProgress = value * 100; });

        await _geoImageCadastre.GetGeoImagesAsync(true, downloadProgress);

        // The image and bounding box are updated only when a dataset was produced; otherwise the
        // previous bitmap stays.
        if (_geoImageCadastre.GeoImageModel?.Dataset != null)
        {
            GeoImage = _geoImageCadastre.GeoImageModel.Dataset.CreateWriteableBitmap();
            _projectManager.CurrentProject.GeoInformation = _geoImageCadastre.GeoImageModel.ComputeBBox(true, _geoImageCadastre.GeoScale, _geoImageCadastre.GeoCoordinatesCenter.ToArray());
        }

        DownloadProgress = null;
    }

    #endregion

    /// <summary>
    /// moveX and moveY are pixel offsets from the image center. The shifted pixel is converted to
    /// map coordinates and then to degrees, becomes the new center, and starts a new download.
    /// </summary>
    public void MoveGeoCoordinatesCenter(double moveX, double moveY)
    {
        // The geotransform comes from the dataset, so nothing happens before the first image has
        // loaded.
        if (_geoImageCadastre?.GeoImageModel?.Dataset == null) return;
        
        _myLogger?.LogInformation("Moved Pixel: {X}/{Y}", moveX, moveY);
        var canvasWidth = _geoImageCanvas?.Bounds.Width;

        var canvasHeight = _geoImageCanvas?.Bounds.Height;

        var centerCanvasX = canvasWidth / 2;
        var centerCanvasY = canvasHeight / 2;

        _myLogger?.LogInformation("Canvas Size: {CanvasWidth}/{CanvasHeight} - Center {CenterCanvasX}/{CenterCanvasY}",
            canvasWidth, canvasHeight, centerCanvasX, centerCanvasY);

        // Centers are null when no bitmap is shown, and the nullable arithmetic below stays null
        // too.
        var centerImageX = GeoImage?.Size.Width / 2;
        var centerImageY = GeoImage?.Size.Height / 2;
        _myLogger?.LogInformation("Image Center: {X}/{Y}", centerImageX, centerImageY);

        var newCenterImageX = centerImageX + moveX;
        var newCenterImageY = centerImageY + moveY;
        _myLogger?.LogInformation("Geo Image New Center: {X}/{Y}", newCenterImageX, newCenterImageY);

        // Affine geotransform: X = gt[0] + gt[1]·px + gt[2]·py and Y = gt[3] + gt[4]·px +
        // gt[5]·py. In a 1000-pixel-wide image with moveX = 100, px = 600; with gt[0] = 100000,
        // gt[1] = 0.5 and gt[2] = 0, X = 100300. These are the map coordinates of the new center
        // pixel.
        var geoTransform = new double[6];
        _geoImageCadastre.GeoImageModel.Dataset.GetGeoTransform(geoTransform);

        var newUpperLeftX = geoTransform[0] + geoTransform[1] * newCenterImageX + geoTransform[2] * newCenterImageY;
        var newUpperLeftY = geoTransform[3] + geoTransform[4] * newCenterImageX + geoTransform[5] * newCenterImageY;


        // The point is treated as EPSG:3857 and converted to EPSG:4326 degrees in place in the
        // array.
        var source = new OSGeo.OSR.SpatialReference("");
        source.ImportFromEPSG(3857); // Web Mercator
        var target = new OSGeo.OSR.SpatialReference("");
        target.ImportFromEPSG(4326); // WGS84
        var ct = new OSGeo.OSR.CoordinateTransformation(source, target);
        // Null coordinates become 0 through GetValueOrDefault; the third element is height.
        var trans = new[] { newUpperLeftX.GetValueOrDefault(), newUpperLeftY.GetValueOrDefault(), 0d };
        ct.TransformPoint(trans);

        var lat = trans[0]; // center lat
        var lng = trans[1]; // center lng

        GeoCurrentPositionLatitude = lat;
        GeoCurrentPositionLongitude = lng;

        // Stored longitude first, matching the parcel geometry order used elsewhere.
        _currentCoordinatesCenter = [lng, lat];

        _myLogger?.LogInformation("Left Mouse Selected Coordinates: {CurrentCoordinatesCenter}",
            _currentCoordinatesCenter);

        // Fire-and-forget, so this method returns before the download completes.
        _ = LoadGeoImageAsync();
    }

    /// <summary>
    /// Navigation hook; it runs the full reload from the current project.
    /// </summary>
    public async void OnNavigatedTo(object arg = null)
    {
        _myLogger.LogInformation("Loading GeoLocation Search Project View");
        await LoadViewModelData();
    }

    private async Task LoadViewModelData()
    {
        _isLoadViewModelDataInProgress = true; // Need this otherwise property set before having the availability of the data to display make a feedback loop
        _myLogger.LogInformation("Loading View Data");

        // Inputs are cleared first so fields from a previous project don't remain when the project
        // has no saved parcel position.
        ParcelPostalCodeInput = string.Empty;
        MunicipalityCode = string.Empty;
        DepartmentCode = string.Empty;
        ParcelSection = string.Empty;
        ParcelTownCollection?.Clear();

        ParcelNumber = string.Empty;

        GeoImage = null;

        IsResidencePrincipal = _projectManager.CurrentProject.Address.IsResidencePrincipal;


        _currentCoordinatesCenter = _projectManager.CurrentProject.CurrentGeoPosition;
        _currentGeoScale = _projectManager.CurrentProject.CurrentGeoScale;
        // A scale of 0 means none was saved; 500 is used and written back to the project.
        if (_currentGeoScale == 0)
        {
            _projectManager.CurrentProject.CurrentGeoScale = _currentGeoScale = 500;
            _projectManager.NotifyProjectStateChanged();
        }

        if (_projectManager.CurrentProject.ParcelPosition != null)
        {
            ParcelPostalCodeInput = _projectManager.CurrentProject.ParcelPosition.PostalCode;
            ParcelTownCollection = new ObservableCollection<AddressModel>(_projectManager.CurrentProject.ParcelPosition.AvailableTowns);
            // First throws when no saved town has the saved city name.
            ParcelTownSelected = _projectManager.CurrentProject.ParcelPosition.AvailableTowns.First(x => x.Address.properties.city == _projectManager.CurrentProject.ParcelPosition.Town);
            ParcelSection = _projectManager.CurrentProject.ParcelPosition.Section;
            ParcelNumber = _projectManager.CurrentProject.ParcelPosition.Number;
        }

        // Assigning a new collection also rebuilds SurfaceTotal through OnParcelCollectionChanged.
        ParcelCollection = new ObservableCollection<ParcelModel>(_projectManager.CurrentProject.ParcelList);

        // Setting this runs OnSelectedGeoScaleChanged, which writes the scale back to the project;
        // while the load flag is set it leaves the image download to the one below.
        SelectedGeoScale = $"1/{_currentGeoScale}";
       // Expects the project to have a SelectedParcel whose department and municipality codes
       // build the cadastre code.
       _currentPostalCode = _projectManager.CurrentProject.SelectedParcel.Parcel.properties.departmentcode + _projectManager.CurrentProject.SelectedParcel.Parcel.properties.municipalitycode;
       
        ProjectAddress = _projectManager.CurrentProject.Address;

        CompletedViewStatuses = _projectManager.CurrentProject.CompletedViewStatuses;

        // The single image download for the reload, awaited before the flag is cleared.
        await LoadGeoImage();
        
        _isLoadViewModelDataInProgress = false;
    }

    /// <summary>
    /// Disposes the image service; the next LoadGeoImage that gets past its checks creates a new
    /// one.
    /// </summary>
    public void OnNavigatedFrom()
    {
        _geoImageCadastre.Dispose();
        _myLogger.LogInformation("Unloading GeoLocation Search Project View");
    }

    #region Partial Events Implementations

    /// <summary>
    /// Only a value of at least five characters clears town, section, number and sheet and starts
    /// the town lookup without awaiting it.
    /// </summary>
    partial void OnParcelPostalCodeInputChanged(string value) // Code Postal !
    {
        if(_isLoadViewModelDataInProgress) return; // Need to stop ! Selectors should not be used !
        
        if (value.Length < 5) return;

        ParcelIsTownSelectorIsVisible = false;

        ParcelTownInput = string.Empty;
        ParcelIsTownDropDownSelectorOpen = false;

        ParcelSection = string.Empty;

        ParcelNumber = string.Empty;

        ParcelSheet = string.Empty;

        _ = LoadAddressAsync();
    }

    partial void OnParcelTownSelectedChanged(AddressModel value) // Commune !
    {
        if(_isLoadViewModelDataInProgress) return; 
        
        if (value == null) return;
        
        // Splits a city code at two characters, for example "75056" into department "75" and
        // municipality "056"; a code shorter than two characters makes Substring throw.
        DepartmentCode = value.Address.properties.citycode.Substring(0, 2);
        
        var cityCode = value.Address.properties.citycode;
        MunicipalityCode = cityCode.Substring(2, cityCode.Length - 2);

        _currentPostalCode = DepartmentCode + MunicipalityCode;
        
        ParcelTownInput = value.Address.properties.city;
    }

    partial void OnParcelCollectionChanged(ObservableCollection<ParcelModel> value)
    {
        // AutoRefresh reevaluates the filter when IsSelected changes. With areas 120 and 80 both
        // selected the sum is 200, and deselecting the second makes it 120.
        SurfaceTotal = value
            .ToObservableChangeSet()
            .AutoRefresh(model => model.IsSelected)
            .Filter(model => model.IsSelected)
            .Sum(model => model.Area);
    }

    partial void OnSelectedGeoScaleChanged(string value)
    {
        _myLogger.LogInformation("Geo Scale changed tp {scale}", value);
        // "1/1000" gives 1000; a value without a slash throws IndexOutOfRangeException, and a
        // non-numeric denominator throws FormatException.
        _currentGeoScale = int.Parse(value.Split("/")[1]);
        _projectManager.CurrentProject.CurrentGeoScale = _currentGeoScale;
        _projectManager.NotifyProjectStateChanged();
        if (!_isLoadViewModelDataInProgress) _ = LoadGeoImage();
    }

    /// <summary>
    /// Writes the choice through to the project's address, including the assignment made during
    /// LoadViewModelData.
    /// </summary>
    partial void OnIsResidencePrincipalChanged(bool value)
    {
        _projectManager.CurrentProject.Address.IsResidencePrincipal = value;
        _projectManager.NotifyProjectStateChanged();
    }
    
    #endregion

    #region Properties Interfaces Implementations

    /// <summary>
    /// The title this page shows in its header.
    /// </summary>
    public string Header => "Projet";
    #endregion
}
