/*
 * Builds a drawable polyline. The constructor clears the visibility list, display name and point
 * list, then creates an empty Avalonia Polyline at z-index 1 from the base colors, dash pattern
 * and thickness. Fill, measurement and text display start turned off.
 */
using System.Collections.Generic;
using Avalonia;
using Avalonia.Controls.Shapes;
using Avalonia.Media;
using BeltaBex.AvaloniaUtils.Models.IShapeModel.Bases;

namespace BeltaBex.AvaloniaUtils.Models.IShapeModel.Shapes;

public class PolyLineShape : DrawableBase
{
	public PolyLineShape()
	{
		ViewVisibility = [];
		DisplayName = "";
		ShapePoints = [];

		InitNewShape();
	}

	private void InitNewShape()
	{
		ShapeName = "Polyline";
		ZIndex = 1;

		CurrentShape = new Polyline
		{
			Fill = new SolidColorBrush(ShapeFillColor),
			Name = DisplayName,
			Points = new List<Point>(),
			Stroke = new SolidColorBrush(ShapeStrokeColor),
			StrokeDashArray = StrokeDashArray,
			StrokeThickness = StrokeThickness,
			ZIndex = ZIndex,
		};

		// Rebuilds the fill with alpha forced to 255 and RGB kept, so a half-transparent fill
		// colour becomes opaque.
		CurrentShape.Fill = new SolidColorBrush(
			Avalonia.Media.Color.FromArgb(255, (CurrentShape.Fill as SolidColorBrush).Color.R, (CurrentShape.Fill as SolidColorBrush).Color.G, (CurrentShape.Fill as SolidColorBrush).Color.B));

		IsFillColorIsVisible = false;
		IsShapeMeasurementIsVisible = false;
		IsShapeTextIsVisible = false;
	}
}
