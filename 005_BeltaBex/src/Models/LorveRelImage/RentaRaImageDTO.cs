/*
 * Saved form of an image entry, holding only plain values such as its path, with no bitmap.
 */
using BeltaBex.AvaloniaUtils.Models.IShapeModel.DTO;

namespace BeltaBex.Models.LorveRelImage;
public class RentaRaImageDTO
{
    public string Id { get; set; } = string.Empty;
    public string CurrentView { get; set; } = string.Empty;
    public bool IsRentaRaImage { get; set; }
    public string ImageName { get; set; } = string.Empty;
    public string ImageFilePath { get; set; } = string.Empty;
}
