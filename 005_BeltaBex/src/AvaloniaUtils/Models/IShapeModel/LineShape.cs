/*
 * Draws a straight line on an Avalonia canvas, with a filled triangle at each end and a rotated
 * text label at its midpoint that shows the line's length in meters by default. Pointer presses
 * start a new line, and IsSelectedPointInShape picks whether a later drag moves an endpoint or the
 * whole line; HandlePointerMoved then applies the chosen mode. After each move it refreshes the
 * label and arrowheads. Every change to the canvas endpoints is copied into the two geo-coordinate
 * dictionaries, which Redraw and the length label read. So the geo values, not the canvas points,
 * are what survive a redraw.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Input;
using Avalonia.Media;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.DependencyInjection;
using Microsoft.Extensions.Logging;
using BeltaBex.AvaloniaUtils.Models.IShapeModel.Bases;
using BeltaBex.AvaloniaUtils.Models.IShapeModel.DTO;
using System.Linq;
using System.Runtime.InteropServices;

namespace BeltaBex.AvaloniaUtils.Models.IShapeModel;

public class LineShape : ShapeBase
{
    /// <summary>
    /// Chooses what HandlePointerMoved does with the pointer position; the mode is set by
    /// HandlePointerPressed or IsSelectedPointInShape.
    /// </summary>
    private enum InteractionMode
    {
        None,
        DrawingNewLine,
        DraggingStartPoint,
        DraggingEndPoint,
        MovingShape
    }

    private InteractionMode _currentInteractionMode;
    private Line _line;
    /// <summary>
    /// Pointer position limited to the canvas bounds, written by GetClampValues before every move
    /// dispatch and read by DrawNewOrUpdateLineWithinCanvas.
    /// </summary>
    private double _clampedX;

    private double _clampedY;

    // Properties for moving the entire line
    private Point _originalMousePosition;
    /// <summary>
    /// Endpoints captured when a whole-line move starts, so each move step offsets them from the
    /// same origin instead of adding up small deltas.
    /// </summary>
    private Point _originalLineStartPoint;
    private Point _originalLineEndPoint;

    private Path _startArrowhead;
    private Path _endArrowhead;
    private double _arrowheadSize;
    /// <summary>
    /// Stored as the label's Tag so its text block can be matched to this line.
    /// </summary>
    private string LineId { get; } = Guid.NewGuid().ToString();

    public override double StrokeThickness { get => _line.StrokeThickness; set => _line.StrokeThickness = value; }
    /// <summary>
    /// Geo positions of the endpoints, kept in step with the canvas points; Redraw rebuilds the
    /// line from these, and the length label measures between them.
    /// </summary>
    private Dictionary<string, double> _startPointGeoMeter = new() { { "Long", 0 }, { "Lat", 0 } };
    private Dictionary<string, double> _endPointGeoMeter = new() { { "Long", 0 }, { "Lat", 0 } };
    /// <summary>
    /// Resolved when the object is built, so construction throws InvalidOperationException if no
    /// logger is registered.
    /// </summary>
    private ILogger<LineShape> _myLogger = Ioc.Default.GetService<ILogger<LineShape>>() ?? throw new InvalidOperationException("ILogger service not found.");
    public bool IsAutoInfoTextOn { get; set; }
    public string? InfoText { get; set; }

    /// <summary>
    /// InitNewShape replaces the Line made here and sets ZIndex, so it must run before
    /// InitializeArrowheads, which copies ZIndex. The label is created last, once the line exists.
    /// </summary>
    public LineShape(Canvas drawingCanvas) : base(drawingCanvas)
    {
        DrawingCanvas = drawingCanvas;
        _line = new Line();
        _currentInteractionMode = InteractionMode.None;
        InitNewShape();
        InitializeArrowheads();
        AddOrUpdateTextInfos();
    }

    private void InitNewShape()
    {
        Name = "Line";
        ShapeName = "Line";
        IsAutoInfoTextOn = true;
        // Shared by the line, arrowheads and label so they stack at the same level.
        ZIndex = 4;
        _line = new()
        {
            Stroke = Brushes.Black,
            StrokeThickness = 2,
            StrokeDashOffset = 0,
            StrokeDashArray = [0.0, 0.0],
            ZIndex = ZIndex
        };
        _currentInteractionMode = InteractionMode.None;
        // Re-laying out the label after each layout pass lets it pick up the size that text
        // measurement gives it.
        _line.LayoutUpdated += _line_LayoutUpdated;
    }

    private void _line_LayoutUpdated(object? sender, EventArgs e)
    {
        AddOrUpdateTextInfos();
    }

    /// <summary>
    /// Both arrowheads are added to the canvas once, with duplicates skipped. On a new line both
    /// points are (0,0), so the first update makes no geometry and the arrowheads stay empty until
    /// the points differ.
    /// </summary>
    private void InitializeArrowheads()
    {
        _arrowheadSize = 5;
        _startArrowhead = new Path
        {
            Fill = Brushes.Black,
            ZIndex = ZIndex
        };
        _endArrowhead = new Path
        {
            Fill = Brushes.Black,
            ZIndex = ZIndex
        };
        AssociatedPaths.Add(_startArrowhead);
        AssociatedPaths.Add(_endArrowhead);
        if (!DrawingCanvas.Children.Contains(_startArrowhead))
        {
            DrawingCanvas.Children.Add(_startArrowhead);
        }

        if (!DrawingCanvas.Children.Contains(_endArrowhead))
        {
            DrawingCanvas.Children.Add(_endArrowhead);
        }

        UpdateArrowheads();
    }

    public override Control GetDrawableElement()
    {
        return _line;
    }

    private void GetClampValues(Point currentMousePosition)
    {
        // Keeps the pointer inside [0, width] and [0, height]; with a width of 100, x = 130
        // becomes 100 and x = -5 becomes 0.
        _clampedX = Math.Max(0, Math.Min(currentMousePosition.X, DrawingCanvas.Bounds.Width));
        _clampedY = Math.Max(0, Math.Min(currentMousePosition.Y, DrawingCanvas.Bounds.Height));
    }
    public override bool HandlePointerPressed(Point currentMousePosition, PointerPointProperties mouseProperties)
    {
        // A press only starts a new line while no other interaction is active; returning false
        // tells the caller the press was not taken.
        if (_currentInteractionMode != InteractionMode.None) return false;

        // Both ends start at the press point; later moves stretch the end point out from there.
        _line.StartPoint = currentMousePosition;
        _line.EndPoint = currentMousePosition;
        _startPointGeoMeter = ConvertPointToGeoDegrees(_line.StartPoint);
        _endPointGeoMeter = ConvertPointToGeoDegrees(_line.EndPoint);
        _currentInteractionMode = InteractionMode.DrawingNewLine;

        return true;
    }

    public override void HandlePointerMoved(Point currentMousePosition)
    {
        GetClampValues(currentMousePosition);
        switch (_currentInteractionMode)
        {
            case InteractionMode.DrawingNewLine:
                DrawNewOrUpdateLineWithinCanvas(true);
                break;
            case InteractionMode.DraggingStartPoint:
                DrawNewOrUpdateLineWithinCanvas(false);
                break;
            // Dragging the end point uses the same update as drawing a new line, because both move
            // the end point to the clamped pointer.
            case InteractionMode.DraggingEndPoint:
                DrawNewOrUpdateLineWithinCanvas(true);
                break;
            case InteractionMode.MovingShape:
                MovingLineWithinCanvas(currentMousePosition);
                break;
        }

        AddOrUpdateTextInfos();
        UpdateArrowheads();
    }

    private void DrawNewOrUpdateLineWithinCanvas(bool endpoint)
    {
        if (endpoint)
        {
            _line.EndPoint = new Point(_clampedX, _clampedY);
            _endPointGeoMeter = ConvertPointToGeoDegrees(_line.EndPoint);
        }
        else
        {
            _line.StartPoint = new Point(_clampedX, _clampedY);
            _startPointGeoMeter = ConvertPointToGeoDegrees(_line.StartPoint);
        }
    }
    /// <summary>
    /// The whole line is shifted by one shared offset so its length and angle stay the same. The
    /// offset is capped so the rightmost endpoint stays within the width and the leftmost stays at
    /// or above 0. With width 100, ends at x = 20 and 90 and deltaX = 30, the cap is min(30, 100 -
    /// 90) = 10. With deltaX = -50 it is max(-50, -20) = -20. The same applies vertically.
    /// </summary>
    private void MovingLineWithinCanvas(Point currentMousePosition)
    {
        double deltaX = currentMousePosition.X - _originalMousePosition.X;
        double deltaY = currentMousePosition.Y - _originalMousePosition.Y;

        double newStartX = _originalLineStartPoint.X + deltaX;
        double newStartY = _originalLineStartPoint.Y + deltaY;
        double newEndX = _originalLineEndPoint.X + deltaX;
        double newEndY = _originalLineEndPoint.Y + deltaY;

        newStartX = Math.Max(0, Math.Min(newStartX, DrawingCanvas.Bounds.Width));
        newStartY = Math.Max(0, Math.Min(newStartY, DrawingCanvas.Bounds.Height));
        newEndX = Math.Max(0, Math.Min(newEndX, DrawingCanvas.Bounds.Width));
        newEndY = Math.Max(0, Math.Min(newEndY, DrawingCanvas.Bounds.Height));

        // Calculate maximum allowed movement in both directions
        double maxRightMovement = Math.Min(deltaX, DrawingCanvas.Bounds.Width - Math.Max(_originalLineStartPoint.X, _originalLineEndPoint.X));
        maxRightMovement = Math.Max(maxRightMovement, -Math.Min(_originalLineStartPoint.X, _originalLineEndPoint.X));

        double maxDownMovement = Math.Min(deltaY, DrawingCanvas.Bounds.Height - Math.Max(_originalLineStartPoint.Y, _originalLineEndPoint.Y));
        maxDownMovement = Math.Max(maxDownMovement, -Math.Min(_originalLineStartPoint.Y, _originalLineEndPoint.Y));

        _line.StartPoint = new Point(_originalLineStartPoint.X + maxRightMovement, _originalLineStartPoint.Y + maxDownMovement);
        _line.EndPoint = new Point(_originalLineEndPoint.X + maxRightMovement, _originalLineEndPoint.Y + maxDownMovement);
        _startPointGeoMeter = ConvertPointToGeoDegrees(_line.StartPoint);
        _endPointGeoMeter = ConvertPointToGeoDegrees(_line.EndPoint);
    }

    /// <summary>
    /// Checks hits in order: start point, then end point, then the segment. On a line shorter than
    /// the snap distance, the start point wins. Each hit sets the interaction mode and posts a
    /// cursor change to the UI thread. Only a segment hit records the origins a whole-line move
    /// needs.
    /// </summary>
    public override bool IsSelectedPointInShape(Point currentMousePosition, out Point closestPoint, out bool movingEntireShape, out bool resizingShape)
    {
        closestPoint = new Point();
        if (IsPointNearStartOrEndLine(currentMousePosition, _line.StartPoint))
        {
            closestPoint = _line.StartPoint;
            _currentInteractionMode = InteractionMode.DraggingStartPoint;
            Dispatcher.UIThread.InvokeAsync(() => DrawingCanvas.Cursor = new Cursor(StandardCursorType.Hand));
            movingEntireShape = false;
            resizingShape = true;
            return true;
        }
        if (IsPointNearStartOrEndLine(currentMousePosition, _line.EndPoint))
        {
            closestPoint = _line.EndPoint;
            _currentInteractionMode = InteractionMode.DraggingEndPoint;
            Dispatcher.UIThread.InvokeAsync(() => DrawingCanvas.Cursor = new Cursor(StandardCursorType.Hand));
            movingEntireShape = false;
            resizingShape = true;
            return true;
        }
        if (IsPointOnTheLine(currentMousePosition, out var projectedPoint))
        {
            // Handle moving the entire line if not near endpoints
            _currentInteractionMode = InteractionMode.MovingShape;
            Dispatcher.UIThread.InvokeAsync(() => DrawingCanvas.Cursor = new Cursor(StandardCursorType.SizeAll));
            _originalMousePosition = currentMousePosition;
            _originalLineStartPoint = _line.StartPoint;
            _originalLineEndPoint = _line.EndPoint;
            movingEntireShape = true;
            resizingShape = false;
            closestPoint = projectedPoint;
            return true;
        }
        movingEntireShape = false;
        resizingShape = false;
        return false;
    }
    /// <summary>
    /// The hit area is a square reaching MagnetThreshold on each side of the point, with strict
    /// comparisons, not a circle.
    /// </summary>
    private bool IsPointNearStartOrEndLine(Point clickPosition, Point point)
    {
        return Math.Abs(clickPosition.X - point.X) < MagnetThreshold
               && Math.Abs(clickPosition.Y - point.Y) < MagnetThreshold;
    }
    /// <summary>
    /// Projects the pointer onto the segment and clamps the projection to it. For start (0,0), end
    /// (10,0) and pointer (4,3), t = 40 / 100 = 0.4, the projection is (4,0), and the distance is
    /// 3. For a zero-length line t is 0/0, which gives NaN, so the comparison returns false.
    /// </summary>
    private bool IsPointOnTheLine(Point currentMousePosition, out Point closePoint)
    {
        Vector start = new(_line.StartPoint.X, _line.StartPoint.Y);
        Vector end = new(_line.EndPoint.X, _line.EndPoint.Y);
        Vector clickPoint = new(currentMousePosition.X, currentMousePosition.Y);
        Vector d = end - start;
        double t = Vector.Dot(clickPoint - start, d) / Vector.Dot(d, d);
        // Clamp t to the [0, 1] range so the point always lies on the segment
        t = Math.Max(0.0, Math.Min(1.0, t));
        Vector projection = start + t * d;
        closePoint = new Point(projection.X, projection.Y);

        return ((clickPoint - projection).Length <= MagnetThreshold);
    }

    /// <summary>
    /// When the endpoints are equal, no geometry can be made, so the method returns and the
    /// previous triangles stay as they were.
    /// </summary>
    private void UpdateArrowheads()
    {
        var startArrowheadGeometry = CreateArrowheadGeometry(_line.StartPoint, _line.EndPoint, _arrowheadSize, true);
        if (startArrowheadGeometry == null) return;
        if (_startArrowhead != null)
        {
            _startArrowhead.Data = startArrowheadGeometry;
        }
        var endArrowheadGeometry = CreateArrowheadGeometry(_line.EndPoint, _line.StartPoint, _arrowheadSize, false);
        if (endArrowheadGeometry == null) return;
        if (_endArrowhead != null)
        {
            _endArrowhead.Data = endArrowheadGeometry;
        }
    }

    /// <summary>
    /// Builds a triangle whose tip sits on the line end and whose base lies size units back along
    /// the line, reaching size units to each side. For tip (0,0), other end (10,0) and size 5, the
    /// corners are (0,0), (5,5) and (5,-5). Returns null when both points are equal, because there
    /// is no direction.
    /// </summary>
    private static StreamGeometry CreateArrowheadGeometry(Point tip, Point directionPoint, double size, bool isStart)
    {
        var direction = new Vector(directionPoint.X - tip.X, directionPoint.Y - tip.Y);
        double length = direction.Length;
        if (length == 0) return null!;

        direction /= length;
        var perp = new Vector(-direction.Y, direction.X);

        var p2 = tip + (size * (direction + perp));
        var p3 = tip + (size * (direction - perp));

        var geometry = new StreamGeometry();
        using (var ctx = geometry.Open())
        {
            ctx.BeginFigure(tip, true);
            ctx.LineTo(p2);
            ctx.LineTo(p3);
            ctx.EndFigure(true);

            return geometry;
        }
    }

    /// <summary>
    /// Creates one label on the first call and then updates every associated label. It runs from
    /// the constructor, layout passes, pointer moves and Redraw.
    /// </summary>
    public override void AddOrUpdateTextInfos()
    {

        Point midpoint = new((_line.StartPoint.X + _line.EndPoint.X) / 2, (_line.StartPoint.Y + _line.EndPoint.Y) / 2);
        bool istStartRightOfEnd = _line.StartPoint.X > _line.EndPoint.X;
        double angle = CalculateLineAngle(_line.StartPoint, _line.EndPoint);
        // Flipping by 180 degrees when the line runs right to left keeps the text upright. For
        // start (100,0) and end (0,0), Atan2 gives 180, and the flip makes 360, the same as 0.
        if (istStartRightOfEnd)
        {
            angle += 180;
        }
        double lineLength = Math.Sqrt(Math.Pow(_line.EndPoint.X - _line.StartPoint.X, 2) + Math.Pow(_line.EndPoint.Y - _line.StartPoint.Y, 2));
        if (AssociatedTextBlocks.Count == 0)
        {
            var textBlock = new TextBlock
            {
                Tag = LineId,
                ZIndex = ZIndex
            };
            DrawingCanvas.Children.Add(textBlock);
            AssociatedTextBlocks.Add(textBlock);
        }
        foreach (var textBlock in AssociatedTextBlocks)
        {
            UpdateTextBlockProperties(textBlock, lineLength, midpoint, angle);
        }
    }
    /// <summary>
    /// Sets the label width to the line length so centered text sits over the middle of the line.
    /// The bottom padding of half its height lifts the text above the stroke.
    /// </summary>
    private void UpdateTextBlockProperties(TextBlock textBlock, double lineLength, Point midpoint, double angle)
    {
        string display = string.Empty;
        textBlock.Width = textBlock.MaxWidth = lineLength; ;
        if (IsAutoInfoTextOn)
        {
            // Auto mode shows two decimals in invariant culture with a unit suffix, such as
            // "12.35m". InfoText keeps the same number without the suffix, so the DTO saves it.
            display = UpdateLineLengthInMeters().ToString("F2", CultureInfo.InvariantCulture) + "m";
            InfoText = UpdateLineLengthInMeters().ToString("F2", CultureInfo.InvariantCulture) ?? "";
        }
        else
        {
            // In manual mode the label shows InfoText as the user set it.
            display = InfoText!;
        }
        textBlock.Text = display;
        textBlock.Foreground = Brushes.Black;
        textBlock.TextAlignment = TextAlignment.Center;
        // Bounds come from the latest layout pass, so the offsets are exact only after the label
        // has been measured once; the LayoutUpdated handler runs this again when that happens.
        textBlock.Padding = new Thickness(0, 0, 0, textBlock.Bounds.Height / 2);
        var transform = Matrix.Identity;
        var rotation = Matrix.CreateRotation(angle * Math.PI / 180);
        var translation = Matrix.CreateTranslation(-textBlock.Bounds.Width / 2, -textBlock.Bounds.Height / 2);
        // In Avalonia's matrix order this rotates around the label's top-left corner, then shifts
        // by half its size. Positioning at the midpoint follows.
        transform *= rotation; // Apply rotation first
        transform *= translation; // Then apply translation
        textBlock.RenderTransform = new MatrixTransform(transform);
        // Applying midpoint
        Canvas.SetLeft(textBlock, midpoint.X);
        Canvas.SetTop(textBlock, midpoint.Y);
    }

    private static double CalculateLineAngle(Point startPoint, Point endPoint)
    {
        double deltaX = endPoint.X - startPoint.X;
        double deltaY = endPoint.Y - startPoint.Y;

        // Returns degrees in (-180, 180]. Canvas y grows downward, so a positive angle turns
        // clockwise on screen.
        double angle = Math.Atan2(deltaY, deltaX) * 180 / Math.PI;

        return angle;
    }

    /// <summary>
    /// Stored as [Long, Lat] but passed latitude first, so each index is swapped on the way into
    /// the distance call.
    /// </summary>
    private double UpdateLineLengthInMeters()
    {
        double[] startGeoCoordinates = [_startPointGeoMeter["Long"], _startPointGeoMeter["Lat"]];
        double[] endGeoCoordinates = [_endPointGeoMeter["Long"], _endPointGeoMeter["Lat"]];
        double lengthMeters = ComputeDistance.VincentyDistance(startGeoCoordinates[1], startGeoCoordinates[0], endGeoCoordinates[1], endGeoCoordinates[0]);
        return lengthMeters;
    }

    /// <summary>
    /// Sets the list to exactly two slots and fills them through a span: index 0 is the start point
    /// and index 1 is the end point, in canvas coordinates.
    /// </summary>
    public override List<Point> GetListOfShapePoints()
    {
        const int arraySize = 2; // two points
        var points = new List<Point>(arraySize);
        CollectionsMarshal.SetCount(points, arraySize);
        var pointSpan = CollectionsMarshal.AsSpan(points);
        int writeIndex = 0;
        pointSpan[writeIndex] = _line.StartPoint;
        writeIndex++;
        pointSpan[writeIndex] = _line.EndPoint;
        writeIndex++;
        return points;
    }

    /// <summary>
    /// Needs at least two entries: the first becomes the start point and the second the end point.
    /// Extra entries are ignored. The geo dictionaries are then recomputed from the converted
    /// canvas points.
    /// </summary>
    public override void AddPoint(List<Point> points)
    {
        _line.StartPoint = ConvertGeoPositionToCanvasPosition(points[0]);
        _line.EndPoint = ConvertGeoPositionToCanvasPosition(points[1]);
        _startPointGeoMeter = ConvertPointToGeoDegrees(_line.StartPoint);
        _endPointGeoMeter = ConvertPointToGeoDegrees(_line.EndPoint);
        UpdateArrowheads();
    }
    /// <summary>
    /// Same order and length rule as AddPoint, but each input is a geo dictionary that is mapped to
    /// canvas coordinates.
    /// </summary>
    public override void AddGeoPoint(List<Dictionary<string, double>> points)
    {
        _line.StartPoint = ConvertGeoMeterToCanvasPointXy(points[0]);
        _line.EndPoint = ConvertGeoMeterToCanvasPointXy(points[1]);
        _startPointGeoMeter = ConvertPointToGeoDegrees(_line.StartPoint);
        _endPointGeoMeter = ConvertPointToGeoDegrees(_line.EndPoint);
        UpdateArrowheads();
    }

    /// <summary>
    /// Rebuilds the canvas points from the stored geo positions, so the line follows the current
    /// geo-to-canvas mapping, then refreshes the arrowheads and label.
    /// </summary>
    public override void Redraw()
    {
        _line.StartPoint = ConvertGeoMeterToCanvasPointXy(_startPointGeoMeter);
        _line.EndPoint = ConvertGeoMeterToCanvasPointXy(_endPointGeoMeter);
        UpdateArrowheads();
        AddOrUpdateTextInfos();
    }

    /// <summary>
    /// Saves the endpoints as geo dictionaries in start-then-end order, so a loaded DTO keeps its
    /// place even if the canvas mapping has changed.
    /// </summary>
    public override ShapeDto ConvertToDTO()
    {
        var shape = new ShapeDto()
        {
            ShapeName = ShapeName!,
            Name = Name!,
            ViewVisibility = ViewVisibility,
            Points = GetListOfShapePoints().Select(p => ConvertPointToGeoDegrees(p)).ToList(),
            StrokeThickness = StrokeThickness,
            IsAutoInfoTextOn = IsAutoInfoTextOn,
            InfoText = InfoText
        };
        return shape;
    }
}
