/*
 * Content of the first page: the builder company and its address, a logo file path that is empty
 * when unset, and the project owner, with the nested objects created up front.
 */
namespace BeltaBex.Models.FirstPage;
public class FirstPageModel
{
    public Builder Builder { get; set; } = new();
    public string LogoPath { get; set; } = string.Empty;
    public ProjectOwner ProjectOwner { get; set; } = new();
}

public class Builder
{
    public string? CompanyName { get; set; }
    public string? StreetNumber { get; set; }
    public string? StreetName { get; set; }
    public string? PlaceName { get; set; }
    public string? Cp { get; set; }
    public string? Municipality { get; set; }
    public string? Country { get; set; }
}
