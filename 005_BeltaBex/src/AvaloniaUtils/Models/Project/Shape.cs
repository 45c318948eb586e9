namespace BeltaBex.AvaloniaUtils.Models.Project;

/// <summary>
/// Kinds of project shapes whose name is stored as the ShapeName.
/// </summary>
public enum Shape
{
    Pool
}
