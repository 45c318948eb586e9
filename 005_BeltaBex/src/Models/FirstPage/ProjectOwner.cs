/*
 * Project owner's first and last names, both optional.
 */
namespace BeltaBex.Models.FirstPage;
public class ProjectOwner
{
    public string? FirstName { get; set; }
    public string? LastName { get; set; }
}
