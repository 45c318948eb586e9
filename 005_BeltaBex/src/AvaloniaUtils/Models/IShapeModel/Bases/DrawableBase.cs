/*
 * Provides a freehand polyline shape on a drawing canvas, keeping its vertices in ShapePoints and
 * copying them into the Avalonia Polyline held in CurrentShape on every UpdateShape. While
 * drawing, the list always ends with a trailing point that follows the mouse: presses fix it and
 * append a new one, and pointer moves overwrite it. Once drawing is over, IsSelectedPointInShape
 * picks the interaction mode (move one vertex or move the whole shape), and HandlePointerMoved
 * applies that mode before redrawing. Rotation, the centre cross and the area label all derive
 * from the same point list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Avalonia;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using BeltaBex.AvaloniaUtils.Models.IShapeModel.DTO;

namespace BeltaBex.AvaloniaUtils.Models.IShapeModel.Bases;

public class DrawableBase : ShapeBase
{
    /// <summary>
    /// A new GUID per instance, stored as the label's Tag so AddOrUpdatePolygonSurfaceLabel can
    /// find this shape's TextBlock among the canvas children.
    /// </summary>
    private string ShapeId { get; } = Guid.NewGuid().ToString();
    /// <summary>
    /// Vertices in drawing order; while drawing, the last entry is the trailing point under the
    /// cursor.
    /// </summary>
    protected List<Point> ShapePoints = new();

    protected Shape CurrentShape { get; set; }

    public override double Diameter
    {
        // Diameter is mapped onto the shape's Width; it reads 0 when there is no shape, and
        // setting it then does nothing.
        get => CurrentShape?.Width ?? 0;
        set
        {
            if (CurrentShape != null) CurrentShape.Width = value;
        }
    }

    public override double FontSize
    {
        // Polylines have no text, so FontSize and Text read fixed values and their setters discard
        // input.
        get => 0;
        set { }
    }

    public override string Text
    {
        get => string.Empty;
        set { }
    }

    public override AvaloniaList<double> StrokeDashArray
    {
        // Without a shape, a dash array of [0, 0] is reported.
        get => CurrentShape?.StrokeDashArray ?? new AvaloniaList<double>([0, 0]);
        set
        {
            if (CurrentShape != null) CurrentShape.StrokeDashArray = value;
        }
    }

    public override double StrokeThickness
    {
        get => CurrentShape?.StrokeThickness ?? 2;
        set
        {
            if (CurrentShape != null) CurrentShape.StrokeThickness = value;
        }
    }

    public override Color ShapeStrokeColor
    {
        // Only SolidColorBrush strokes are read back; any other brush type, or a missing shape,
        // reads as black.
        get => (CurrentShape?.Stroke as SolidColorBrush)?.Color ?? Colors.Black;
        set
        {
            if (CurrentShape != null)
                CurrentShape.Stroke = new SolidColorBrush(value); // new solid brush
        }
    }

    public override Color ShapeFillColor
    {
        // Likewise, a non-solid or absent fill reads as transparent.
        get => (CurrentShape?.Fill as SolidColorBrush)?.Color ?? Brushes.Transparent.Color;
        set
        {
            if (CurrentShape != null)
                CurrentShape.Fill = new SolidColorBrush(value); // new solid brush
        }
    }

    public override Control GetDrawableElement()
    {
        return CurrentShape ?? throw new NotSupportedException("Drawable Element must return the shape.");
    }

    protected override void UpdateShape()
    {
        // Assigning a fresh copy means later edits to ShapePoints do not show until UpdateShape
        // runs again; any shape other than a Polyline makes every redraw throw.
        if (CurrentShape is Polyline pl)
            pl.Points = new List<Point>(ShapePoints);
        else
            throw new InvalidOperationException("Unsupported shape type");

        // Adds the shape to the canvas only once, so repeated redraws do not duplicate it.
        if (!DrawingCanvas.Children.Contains(CurrentShape)) DrawingCanvas.Children.Add(CurrentShape);

        UpdateCenterCross(GetShapeCenterPoint());
    }

    public override List<Point> GetListOfShapePoints()
    {
        return new List<Point>(ShapePoints);
    }

    private void DrawingPolylineWithinCanvas(Point currentMousePosition)
    {
        // Moves only the trailing rubber-band point; with no points there is nothing to follow.
        if (ShapePoints.Count > 0) ShapePoints[^1] = currentMousePosition;
    }


    private bool IsClickNearALineFromShape(Point currentMousePosition, out Point closestPoint)
    {
        closestPoint = new Point();
        var isNear = false;
        foreach (var (index, point) in ShapePoints.Select((p, i) => (i, p)))
        {
            var p1 = ShapePoints[index];
            // The modulo pairs the last point with the first, so the closing edge is tested too;
            // with one point, p1 equals p2 and the segment collapses to that point.
            var p2 = ShapePoints[(index + 1) % ShapePoints.Count];
            var pp = ClosestPointOnLineSegment(currentMousePosition, p1, p2);
            // The loop does not stop at a match, so when several edges are near, the closest point
            // on the last matching edge is returned.
            if (IsClickNearShapePoint(currentMousePosition, pp))
            {
                isNear = true;
                closestPoint = pp;
            }
        }

        return isNear;
    }

    private bool IsClickNearAPointFromShape(Point currentMousePosition, out Point closestPoint)
    {
        closestPoint = new Point();
        // Reset before the search, so a miss leaves the index at -1.
        SelectedPointForMoveIndex = -1;
        foreach (var (index, point) in ShapePoints.Select((p, i) => (i, p)))
        {
            // The first vertex by index that lies within reach wins.
            if (!IsClickNearShapePoint(currentMousePosition, point)) continue;
            SelectedPointForMoveIndex = index;
            {
                closestPoint = point;
                return true;
            }
        }

        return false;
    }

    public override void HandlePointerMoved(Point currentMousePosition)
    {
        switch (CurrentInteractionMode)
        {
            case InteractionMode.DrawingNew:
                DrawingPolylineWithinCanvas(currentMousePosition);
                break;

            case InteractionMode.MovingShape:
                MovePolygonWithinCanvas(currentMousePosition);
                AddOrUpdateTextInfos();
                break;
            case InteractionMode.MovingPoint:
                MovePointFromShapeWithinCanvas(currentMousePosition);
                AddOrUpdateTextInfos();
                break;
            case InteractionMode.None:
            case InteractionMode.ResizingShape:
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }

        UpdateShape();
    }

    protected virtual void MovePolygonWithinCanvas(Point currentMousePosition)
    {
    }

    protected virtual void MovePointFromShapeWithinCanvas(Point newPosition)
    {
        // Positions rejected by CheckPointWithinCanvas leave the vertex where it is.
        if (CheckPointWithinCanvas(newPosition) == false) return;
        // Relies on SelectedPointForMoveIndex having been set by a successful vertex hit in
        // IsClickNearAPointFromShape.
        ShapePoints[SelectedPointForMoveIndex] = newPosition; // Move only the selected point
        UpdateShape();
    }

    public override bool HandlePointerPressed(Point currentMousePosition, PointerPointProperties mouseProperties)
    {
        if (CurrentInteractionMode == InteractionMode.None)
        {
            CurrentInteractionMode = InteractionMode.DrawingNew;
            // The first press seeds two equal points: the fixed start and the trailing point that
            // follows the mouse.
            if (ShapePoints.Count == 0)
            {
                ShapePoints.Add(currentMousePosition);
                ShapePoints.Add(currentMousePosition); // for line drawing
                UpdateShape();
            }
        }
        else
        {
            // Later presses fix the trailing point at the click and append a new trailing point.
            ShapePoints[^1] = currentMousePosition;
            ShapePoints.Add(currentMousePosition); // for line drawing
        }

        if (mouseProperties.IsRightButtonPressed)
        {
            // Right-click first appended a trailing point above, so two removals drop that and the
            // last fixed point; at two or fewer points nothing is removed, so at least the first
            // point is left (the canvas deletes a shape left with one point).
            if (ShapePoints.Count > 2)
            {
                ShapePoints.RemoveAt(ShapePoints.Count - 1);
                ShapePoints.RemoveAt(ShapePoints.Count - 1);
            }

            UpdateShape();
        }


        return true;
    }

    public override bool IsSelectedPointInShape(Point currentMousePosition, out Point closestPoint,
        out bool movingEntireShape, out bool resizingShape)
    {
        closestPoint = new Point();
        movingEntireShape = false;
        resizingShape = false;

        // Vertex hits are checked before edges and the centre cross, so a click on a corner moves
        // that corner, not the whole shape.
        if (IsClickNearAPointFromShape(currentMousePosition, out var pointToMove))
        {
            CurrentInteractionMode = InteractionMode.MovingPoint;
            CanvasControl.SetCursor(StandardCursorType.Arrow);
            MoveStartOffset = currentMousePosition;
            closestPoint = pointToMove;
            movingEntireShape = false;
            resizingShape = true;
            return true;
        }

        if (IsClickNearALineFromShape(currentMousePosition, out var point) ||
            IsClickNearCrossCenter(currentMousePosition, out point))
        {
            CurrentInteractionMode = InteractionMode.MovingShape; // Set mode to moving
            CanvasControl.SetCursor(StandardCursorType.SizeAll);
            MoveStartOffset = currentMousePosition;
            closestPoint = point;
            movingEntireShape = true;
            resizingShape = false;
            return true;
        }

        return false;
    }

    protected override Point GetShapeCenterPoint()
    {
        // The mean of the vertices, including any trailing point, not the area centroid; for
        // (0,0), (4,0), (4,2) it gives (8/3, 2/3). With fewer than two points it returns (0,0).
        return ShapePoints.Count < 2
            ? default
            : new Point(ShapePoints.Average(p => p.X), ShapePoints.Average(p => p.Y));
    }

    public override void SetRotation(double angle)
    {
        // Angle is an absolute, truncated value; only the change since the last call is applied.
        // Example: previous 30 and angle 45.7 give Rotation 45 and a 15-degree turn.
        Rotation = Math.Truncate(angle);
        var rotationDegrees = Rotation - PreviousRotationDegrees;
        PreviousRotationDegrees = Rotation;

        var centerPoint = GetShapeCenterPoint();


        var rotatedPoints = ShapePoints
            .Select(p => RotatePoint(p, centerPoint.X, centerPoint.Y, rotationDegrees))
            .ToList();

        // Replaces the list with a new one rather than editing it in place.
        ShapePoints = rotatedPoints;
        UpdateShape();
    }

    public override void AddPoint(List<Point> points)
    {
    }

    public override void Redraw()
    {
    }

    public override bool IsClickNearCrossCenter(Point currentMousePosition, out Point centerPoint)
    {
        centerPoint = GetShapeCenterPoint();
        return IsClickNearShapePoint(currentMousePosition, centerPoint);
    }

    public override void AddOrUpdateTextInfos()
    {
        var textInfos = string.Empty;
        if (IsShapeTextIsVisible)
            textInfos += $"{ShapeName}\n";
        if (IsShapeMeasurementIsVisible)
        {
            var area = 0.0;
            // Shoelace formula with j trailing i by one and wrapping at the start. For (0,0),
            // (2,0), (2,2), (0,2) the sum is -8, giving area 4; with ScaleFactor 0.5 that is
            // 1.00m². An empty list gives 0.
            var j = ShapePoints.Count - 1;
            for (var i = 0; i < ShapePoints.Count; i++)
            {
                area += (ShapePoints[j].X + ShapePoints[i].X) * (ShapePoints[j].Y - ShapePoints[i].Y);
                j = i;
            }

            // ScaleFactor is squared because it converts a length, and area has two length
            // dimensions.
            area = Math.Abs(area / 2.0) * Math.Pow(ScaleFactor, 2);

            textInfos += $"{area:F2}m²";
        }

        AddOrUpdatePolygonSurfaceLabel(textInfos);
    }

    private void AddOrUpdatePolygonSurfaceLabel(string labelText)
    {
        // Without points no centre can be averaged, so no label is created or moved.
        if (ShapePoints.Count < 1) return;

        // Calculate the center of the polygon
        var centerX =
            ShapePoints.Average(point => point.X);
        // The label centres on the vertex mean, raised by TextOffsetFromCenter.
        var centerY = ShapePoints.Average(point => point.Y) -
                      TextOffsetFromCenter; // Offset so that it appears on top of the shape
        TextBlock tb;
        // Check if there's an existing TextBlock associated with this polygon
        var existingTextBlock = DrawingCanvas.Children.OfType<TextBlock>()
            .FirstOrDefault(tb => tb.Tag as string == ShapeId);

        // Lookup by Tag keeps one label per shape across repeated updates.
        if (existingTextBlock != null)
        {
            tb = existingTextBlock;
        }
        else
        {
            // Create a new TextBlock to display the area of the polygon
            tb = new TextBlock
            {
                Tag = ShapeId,
                Text = labelText,
                Foreground = Brushes.Black, // Change color as needed
                TextAlignment = TextAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
                ZIndex = 2
            };

            // Measure the size of the TextBlock
            // Infinite bounds let the text report its natural size, which is used to center it on
            // the shape.
            tb.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));

            // Set the position of the TextBlock in the center of the polygon
            Canvas.SetLeft(tb, centerX - tb.DesiredSize.Width / 2);
            Canvas.SetTop(tb, centerY - tb.DesiredSize.Height / 2);

            // Add the TextBlock to the Canvas
            DrawingCanvas.Children.Add(tb);

            // Add the TextBlock to the AssociatedTextBlocks list
            AssociatedTextBlocks.Add(tb);
        }

        // Runs for both new and existing labels: text changes alter the label's width, so it is
        // re-measured and re-centred each time.
        tb.Text = labelText;
        tb.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
        Canvas.SetLeft(tb, centerX - tb.DesiredSize.Width / 2);
        Canvas.SetTop(tb, centerY - tb.DesiredSize.Height / 2);
    }

    public override ShapeDto? ConvertToDTO()
    {
        // This shape type produces no DTO.
        return null;
    }

    public override void OnShapeInit()
    {
    }
}
