namespace BeltaBex.Services.GeoImage;

/// <summary>
/// Loads the map images of the current project, reporting the scale in progress and the image
/// progress separately; the token stops the loading.
/// </summary>
public interface IGeoImage
{
    Task LoadGeoImage(IProgress<double> progressScale, IProgress<double> progressImage, CancellationToken cancellationToken);

    void CloseGeoPortalDatasetSource();
}
