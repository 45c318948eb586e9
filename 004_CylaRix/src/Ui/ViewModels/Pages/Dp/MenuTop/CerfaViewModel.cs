/*
 * Backs a page where the user searches for an address, picks one and sees its parcels and a map
 * image for the current project. Choosing an address writes it into the shared
 * ProjectManager.CurrentProject, rebuilds MyCerfa from it, reloads the parcel list and starts an
 * image download through the GeoImage service with two progress reporters. The displayed image is
 * a JPEG in the project folder whose file name is built from the project name and the selected map
 * type and scale. OnNavigatedTo restores page state from the project and subscribes the change
 * handlers, and OnNavigatingFrom removes them again.
 */
using System.Collections.ObjectModel;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media.Imaging;
using Avalonia.Platform;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.DependencyInjection;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using MvvmNavigation.Avalonia.Abstractions;
using BeltaBex.Helpers;
using BeltaBex.Models.Address;
using BeltaBex.Models.Parcel;
using BeltaBex.Models.ProjectManager;
using BeltaBex.Services.AddressLookup;
using BeltaBex.Services.GeoImage;
using BeltaBex.Services.ProjectManager;
using Avalonia.Media;
using OSGeo.GDAL;
namespace CylaRix.Ui.ViewModels.Pages.Dp.MenuTop;

[RegisterViewModel(ServiceLifetime.Singleton)]
public partial class CerfaViewModel : ViewModelBase, INavigationHintsAware
{
	/// <summary>
	/// Resolved from the default container when the instance is built; if no logger is registered,
	/// construction throws.
	/// </summary>
	private readonly ILogger<CerfaViewModel> _myLogger = Ioc.Default.GetService<ILogger<CerfaViewModel>>() ?? throw new InvalidOperationException("ILogger service not found.");
	[ObservableProperty] private string _searchAddress;
    /// <summary>
    /// Every edit of the search text starts a lookup, and SearchNewAddress ignores texts shorter
    /// than three characters.
    /// </summary>
    partial void OnSearchAddressChanged(string value)
    {
        SearchNewAddress(value);
    }
    [ObservableProperty] private AddressModel _currentAddress;
    /// <summary>
    /// A null selection is ignored. Otherwise the address is stored on the project, MyCerfa is
    /// rebuilt from it, and the image load starts, which also reloads the parcel list.
    /// </summary>
    partial void OnCurrentAddressChanged(AddressModel value)
    {
        if (value == null) return;

        if (ProjectManager != null)
        {
            ProjectManager.CurrentProject.Address = value;
            MyCerfa = ProjectManager.CurrentProject.BindAddressToCerfa();
            IsAddressPanelIsVisible = true;
            ProjectManager.NotifyProjectStateChanged();
        }
        LoadGeoImageAsync();
    }
    [ObservableProperty] private ObservableCollection<AddressModel> _addressCollection;
    [ObservableProperty] private ObservableCollection<ParcelModel> _parcelCollection;
    [ObservableProperty] string _totalParcelSqm = string.Empty;
    [ObservableProperty] private double _mouseCurrentCanvasPositionX;
    [ObservableProperty] private double _mouseCurrentCanvasPositionY;
    [ObservableProperty] private double _geoCurrentCanvasPositionX;
    [ObservableProperty] private double _geoCurrentCanvasPositionY;
    private Dataset? _currentDataset;
    [ObservableProperty] private bool _isAddressPanelIsVisible;
    [ObservableProperty] CerfaModel _myCerfa = new CerfaModel();

    [ObservableProperty] private Bitmap? _cerfaGeoImage;
    /// <summary>
    /// Disposes the bitmap being replaced on each assignment, so only the one currently shown keeps
    /// its native memory.
    /// </summary>
    partial void OnCerfaGeoImageChanged(Bitmap? oldValue, Bitmap? newValue) => oldValue?.Dispose();
    [ObservableProperty] private int _cerfaGeoScale;
    [ObservableProperty] private string _viewGeoImage2Scale = string.Empty;
    [ObservableProperty] private int _geoModelComboBoxIndex;
    /// <summary>
    /// An index outside the map keeps the current type; a known index (0 to 2) switches the type
    /// and reloads the image file from disk.
    /// </summary>
    partial void OnGeoModelComboBoxIndexChanged(int value)
    {
        _myLogger.LogInformation("Selected Geo Type: {Index}", value);
        if (!_geoTypeComboIndexToTagMap.TryGetValue(value, out var newGeoType)) return;
        _currentGeoTypeImage = newGeoType;
        UpdateGeoImageInsideView();
    }

    [ObservableProperty] private int _geoScaleComboBoxIndex;
    /// <summary>
    /// For example, index 3 maps to 1000, which logs "1/1000" and selects files ending in
    /// "_1000.jpg".
    /// </summary>
    partial void OnGeoScaleComboBoxIndexChanged(int value)
    {
        if (!_scaleComboIndexToTagMap.TryGetValue(value, out var newGeoScale)) return;
        _myLogger.LogInformation("Selected Geo Scale: 1/{Scale}", newGeoScale);
        _currentGeoScaleImage = newGeoScale;
        UpdateGeoImageInsideView();
    }
    [ObservableProperty] private int _parcelListBoxSelectedItemIndex;
    [ObservableProperty] private double _progressBarScale;
    [ObservableProperty] private double _progressBarImage;
    [ObservableProperty] private bool _progressBarGeoDownloadIsVisible;
    [ObservableProperty] private bool _refreshGeoImageButtonIsVisible;
    
    /// <summary>
    /// Only one download is tracked; starting a new one cancels the previous one through this
    /// source.
    /// </summary>
    private CancellationTokenSource? _cancellationTokenSourceGeoImageLoading;

    /// <summary>
    /// GetService can return null, which is why most methods test these services before using them.
    /// </summary>
    private IProjectManager ProjectManager { get; } = Ioc.Default.GetService<IProjectManager>();
    private IAddressLookup AddressLookup { get; } = Ioc.Default.GetService<IAddressLookup>();
    private IGeoImage GeoImage { get; } = Ioc.Default.GetService<IGeoImage>();

    /// <summary>
    /// Only reloads when the project address has exactly two coordinates and the first is non-zero,
    /// meaning a located address has been chosen.
    /// </summary>
    [RelayCommand]
    private void RefreshGeoImage()
    {
        if (ProjectManager != null && ProjectManager.CurrentProject.Address.Address.geometry.coordinates.Count == 2 &&
            ProjectManager.CurrentProject.Address.Address.geometry.coordinates[0] != 0)
        {
            LoadGeoImageAsync();
        }
    }
    [RelayCommand]
    private void ParcelChecked(ParcelModel parcel)
    {
        ProjectManager?.NotifyProjectStateChanged();
        UpdateParcelListTotalSqm();
    }
    /// <summary>
    /// Maps a scale combo index to the scale denominator, which is used both in the log text and in
    /// the image file name.
    /// </summary>
    private readonly Dictionary<int, int> _scaleComboIndexToTagMap = new()
    {
        { 0, 200 },
        { 1, 500 },
        { 2, 650 },
        { 3, 1000 },
        { 4, 1250 },
        { 5, 1500 },
        { 6, 2000 },
        { 7, 2500 },
        { 8, 4000 },
        { 9, 5000 }
    };
    
    private readonly Dictionary<int, string> _geoTypeComboIndexToTagMap = new()
    {
        { 0, "WmsOrtho" },
        { 1, "WmsFR" },
        { 2, "WmsPci" }
    };
    
    /// <summary>
    /// These defaults match combo index 0 of each map.
    /// </summary>
    private string _currentGeoTypeImage = "WmsOrtho";
    private int _currentGeoScaleImage = 200;
    
    /// <summary>
    /// Any field change in the cerfa stores the whole model back on the project and raises the
    /// project state notification.
    /// </summary>
    private void OnMyCerfaPropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        if (ProjectManager == null) return;
        _myLogger.LogInformation("PROPERTY changed: {e.PropertyName}", e.PropertyName);
        ProjectManager.CurrentProject.Cerfa = MyCerfa;
        ProjectManager.NotifyProjectStateChanged();
    }

    private void OnViewModelPropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        
    }

    private void OnViewModelPropertyChanging(object? sender, System.ComponentModel.PropertyChangingEventArgs e)
    {

    }

    /// <summary>
    /// For example, project "P1" with type WmsOrtho and scale 1000 gives
    /// "&lt;folder&gt;/P1_WmsOrtho_1000.jpg". If the helper returns null, the bundled white image
    /// is shown instead.
    /// </summary>
    private void UpdateGeoImageInsideView()
    {
        if (ProjectManager?.CurrentProject.FolderPath == null) return;

        var imagePath = Path.Combine(ProjectManager.CurrentProject.FolderPath, $"{ProjectManager.CurrentProject.Name}_{_currentGeoTypeImage}_{_currentGeoScaleImage}.jpg");

        var cerfaGeoImage = ImageHelper.MagickImageToAvaloniaBitmap(imagePath);
   

        if (cerfaGeoImage == null)
        {
            var uriWhiteImage = new Uri("avares://BeltaBex/Assets/Image/WhiteImage.jpg");
            using var stream = AssetLoader.Open(uriWhiteImage);
            CerfaGeoImage = new Bitmap(stream);
        }
        else CerfaGeoImage = cerfaGeoImage;
    }

    private async void LoadParcelList(AddressModel? value)
    {
        // The list is emptied first so the view clears while the lookup runs on a worker thread.
        // The result is then copied into the project so later visits can reuse it.
        ParcelCollection = new ObservableCollection<ParcelModel>();
        var geoportalParcelList = await Task.Run(() => AddressLookup?.GetGeoPortalParcelListOldAsync(value));
        ParcelCollection = new ObservableCollection<ParcelModel>(geoportalParcelList);
        if (ProjectManager != null)
        {
            ProjectManager.CurrentProject.ParcelList = ParcelCollection.ToList();
            ProjectManager.NotifyProjectStateChanged();
        }
        UpdateParcelListTotalSqm();
    }

    /// <summary>
    /// The project cerfa becomes MyCerfa before the handlers are subscribed at the end, so they
    /// attach to the project's own instance.
    /// </summary>
    public void OnNavigatedTo(object? arg = null)
    {
        _myLogger.LogInformation("Loaded View");
        if (ProjectManager != null)
        {
            MyCerfa = ProjectManager.CurrentProject.Cerfa;
            if (ProjectManager.CurrentProject.Address.Address.geometry.coordinates.Count == 2 &&
                ProjectManager.CurrentProject.Address.Address.geometry.coordinates[0] != 0)
            {
                IsAddressPanelIsVisible = true;
            }

            ProgressBarGeoDownloadIsVisible = false;
            RefreshGeoImageButtonIsVisible = !ProgressBarGeoDownloadIsVisible;

            // Generated setters only call their Changed handlers when the value differs, so the
            // explicit UpdateGeoImageInsideView below makes sure an image is shown even when the
            // indexes were already 0 and 3.
            GeoModelComboBoxIndex = 0;
            GeoScaleComboBoxIndex = 3;

            // An empty text stops at the length check in SearchNewAddress, so no lookup is made.
            SearchAddress = string.Empty;
            UpdateGeoImageInsideView();
            
            // Parcels are only fetched when the project has none saved; otherwise the stored list
            // is shown.
            if (ProjectManager.CurrentProject.ParcelList.Count == 0)
            {
                LoadParcelList(ProjectManager.CurrentProject.Address);
            }
            else
            {
                ParcelCollection = new ObservableCollection<ParcelModel>(ProjectManager.CurrentProject.ParcelList);
            }
        }
        UpdateParcelListTotalSqm();
        PropertyChanged += OnViewModelPropertyChanged;
        PropertyChanging += OnViewModelPropertyChanging;
        MyCerfa.PropertyChanged += OnMyCerfaPropertyChanged;
    }
    
    /// <summary>
    /// Mirrors the subscriptions made in OnNavigatedTo. Only the view's collection is cleared; the
    /// project's ParcelList stays as it is.
    /// </summary>
    public void OnNavigatingFrom()
    {
        PropertyChanged -= OnViewModelPropertyChanged;
        PropertyChanging -= OnViewModelPropertyChanging;
        MyCerfa.PropertyChanged -= OnMyCerfaPropertyChanged;
        ParcelCollection = new ObservableCollection<ParcelModel>();
    }

    private async void SearchNewAddress(string newAddress)
    {
        if (newAddress == null || newAddress.Length < 3)
        {
            return;
        }
        var geoportalAddressList = await AddressLookup?.GetGeoPortalAddressListAsync(newAddress);
        // Drops stale replies. For example, if "rue" is typed and then "rue d", a late reply for
        // "rue" no longer matches SearchAddress and is discarded.
        if (newAddress != SearchAddress) return;
        AddressCollection = new ObservableCollection<AddressModel>(geoportalAddressList);
    }

    private async void LoadGeoImageAsync()
    {
        if (ProjectManager == null) return;
        LoadParcelList(ProjectManager.CurrentProject.Address);
        ProgressBarGeoDownloadIsVisible = true;
        RefreshGeoImageButtonIsVisible = !ProgressBarGeoDownloadIsVisible;

        // Cancels any download still running before a new token is created for this one.
        _cancellationTokenSourceGeoImageLoading?.Cancel();
        _cancellationTokenSourceGeoImageLoading = new CancellationTokenSource();

        // In the designer the method stops here, after the progress bar has been made visible.
        if (Design.IsDesignMode)return;

        // Progress<T> built on the UI thread posts its callbacks back to that thread. The scale
        // fraction becomes a rounded percentage, for example 0.456 becomes 46.
        var progressScale = new Progress<double>(value =>
        {
            value = Math.Round(value * 100);
            ProgressBarScale = value;
        });
        var progressProgressBarImage = new Progress<double>(value =>
        {
            ProgressBarImage = value;
        });
        try
        {
            if (GeoImage != null)
                await GeoImage.
                    LoadGeoImage(progressScale, progressProgressBarImage, _cancellationTokenSourceGeoImageLoading.Token);
        }
        catch (OperationCanceledException)
        {
            // On cancellation the dataset source is closed, and execution still continues below to
            // hide the progress bar and show whatever file exists.
            _myLogger.LogWarning("Geo Image process cancelled");
            GeoImage?.CloseGeoPortalDatasetSource();
        }

        ProgressBarGeoDownloadIsVisible = false;
        RefreshGeoImageButtonIsVisible = !ProgressBarGeoDownloadIsVisible;
      
        
        // The field is set directly because the index setter below fires no handler when the index
        // is already 3.
        _currentGeoScaleImage = 1000;
        GeoScaleComboBoxIndex = 3;
        GeoModelComboBoxIndex = 0;
        UpdateGeoImageInsideView();
        
        var selectProjectVm = Ioc.Default.GetService<SelectProjectViewModel>();
    }
    
    public void StopLoadingGeoImage()
    {
        // Has an effect only while a download is in progress. The waiting LoadGeoImageAsync
        // reaches its cancellation branch if the service throws OperationCanceledException.
        _cancellationTokenSourceGeoImageLoading?.Cancel();
    }
    private IEnumerable<ParcelModel>? GetCheckedParcels()
    {
        // Returns null when no collection exists; otherwise it returns the selected parcels and
        // logs the id, sheet and number of each.
        List<ParcelModel>? checkedParcels = ParcelCollection?.Where(parcel => parcel.IsSelected).ToList();
        if (checkedParcels == null) return null;
        foreach (var parcel in checkedParcels)
        {
            _myLogger.LogInformation("Parcel ID: {parcel.Parcel.properties.id} - Sheet: {parcel.Parcel.properties.sheet} - Number: {parcel.Parcel.properties.number}", parcel.Parcel.properties.id, parcel.Parcel.properties.sheet, parcel.Parcel.properties.number);
        }

        return checkedParcels;
    }
    
    
    private void UpdateParcelListTotalSqm()
    {
        // Gathers the checked parcels through GetCheckedParcels, which also logs each one.
        var checkedParcels = GetCheckedParcels();
    }
}
