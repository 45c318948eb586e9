/*
 * Default user preferences kept as plain strings, each empty until the configuration supplies it.
 */
namespace BeltaBex.Models.ApplicationConfiguration;
public class DefaultUserSettings
{
    public string UserLanguage { get; set; } = string.Empty;
    public string UserDocumentHomeFolder { get; set; } = string.Empty;
    public string UserMainMenuPosition { get; set; } = string.Empty;
    public string UserVersionSettings { get; set; } = string.Empty;
}
