using Avalonia;
using Avalonia.Collections;
using Avalonia.Media;

namespace BeltaBex.AvaloniaUtils.Models.IShapeModel.DTO;

/// <summary>
/// The saved form of one shape in the project file (ProjectModel.ShapeList). ShapeName tells which
/// shape to rebuild; points and positions are kept as geographic dictionaries so they follow the
/// map. Only the members a given shape needs are filled.
/// </summary>
public class ShapeDto
{
    public Guid? Id { get; set; }
    public string ShapeName { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public List<string> ViewVisibility { get; set; } = new();
    public List<Dictionary<string, double>> Points { get; set; } = new();
    public string StrokeThicknessName { get; set; } = string.Empty;
    public double StrokeThickness { get; set; }
    public AvaloniaList<double>? StrokeDashArray { get; set; }
    public Color ShapeStrokeColor { get; set; }
    public Color ShapeFillColor { get; set; }
    public Dictionary<string, double>? GeoPosition { get; set; }
    public Point Position { get; set; }
    public double Rotation { get; set; }
    public double Diameter { get; set; }
    public double FontSize { get; set; }
    public string? Text { get; set; }
    public bool IsAutoInfoTextOn { get; set; }
    public string? InfoText { get; set; }
    public double Size { get; set; }
    public double Scale { get; set; }
    public bool IsFillColorIsVisible { get; set; }
    public bool IsShapeMeasurementIsVisible { get; set; }
    public bool IsShapeRotationIsVisible { get; set; }
    public bool IsShapeStrokeDashArrayIsVisible { get; set; }
    public bool IsShapeStrokeThicknessIsVisible { get; set; }
    public bool IsShapeTextIsVisible { get; set; }
}
