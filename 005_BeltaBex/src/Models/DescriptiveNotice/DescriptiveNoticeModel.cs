/*
 * Holds the descriptive notice as separate optional free-text sections, each left null until the
 * user writes it.
 */
namespace BeltaBex.Models.DescriptiveNotice;

public class DescriptiveNoticeModel
{
    public string? ProjectDescription { get; set; }
    public string? MaterialsColorsDescription { get; set; }
    public string? ConstructionBreakDescription { get; set; }
    public string? GreenSpacesDescription { get; set; }
    public string? AdditionalInformation { get; set; }
}
