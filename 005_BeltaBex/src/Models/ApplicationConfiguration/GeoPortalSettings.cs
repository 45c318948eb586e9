/*
 * Holds the address search service URL, empty until configured.
 */
namespace BeltaBex.Models.ApplicationConfiguration;
public class GeoPortalSettings
{
    public string GeoAddressSearchUrl { get; set; } = string.Empty;
}
