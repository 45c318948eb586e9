namespace BeltaBex.Models.ApplicationConfiguration;
/// <summary>
/// Settings for the on-disk cache of map images.
/// </summary>
public class GeoImageSettings
{
    public string GeoImageCacheFolder { get; set; } = string.Empty;
    /// <summary>
    /// Held as text; whoever reads it must parse it and decide its unit.
    /// </summary>
    public string GeoImageDefaultCacheSize { get; set; } = string.Empty;
    /// <summary>
    /// Address of the map server (WMS) the images are read from.
    /// </summary>
    public string GeoImageServerUrl { get; set; } = string.Empty;
}
