/*
 * Draws a line between two geographic endpoints, with a triangular arrowhead at each end and a
 * rotated label in the middle that shows the length in metres or a custom text. The two
 * latitude/longitude dictionaries hold the line's state: Redraw converts them to canvas points for
 * the Line control, and the arrowheads and label are rebuilt from those canvas points. A pointer
 * press while the mode is None starts a new line with both ends at the cursor.
 * IsSelectedPointInShape decides whether a later drag moves the start point, the end point or the
 * whole segment. HandlePointerMoved then applies the chosen mode, turning the clamped canvas
 * positions back into geographic points. OnShapeInit must run once a drawing canvas exists,
 * because it adds the arrowhead paths and the label to that canvas.
 */
namespace BeltaBex.AvaloniaUtils.Models.IShapeModel.Shapes;

using Avalonia;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using BeltaBex.AvaloniaUtils.Models.IShapeModel.Bases;
using BeltaBex.AvaloniaUtils.Models.IShapeModel.DTO;
using Path = Avalonia.Controls.Shapes.Path;

/// <summary>
/// Defines the <see cref="LineShape" />
/// </summary>
public class LineShape : ControlsBase
{
    /// <summary>
    /// Gets or sets the IsAutoInfoTextOn
    /// </summary>
    public bool IsAutoInfoTextOn { get; set; }

    /// <summary>
    /// Gets or sets the InfoText
    /// </summary>
    public string InfoText { get; set; }

    /// <summary>
    /// Gets or sets the StrokeThickness
    /// </summary>
    public override double StrokeThickness
    {
        // The thickness is read from and written to the drawn Line itself, so the exported value
        // always matches what is on screen.
        get => _line.StrokeThickness;
        set => _line.StrokeThickness = value;
    }

    /// <summary>
    /// Defines the _line
    /// </summary>
    private Avalonia.Controls.Shapes.Line _line;

    /// <summary>
    /// Defines the _clampedX
    /// </summary>
    private double _clampedX;

    /// <summary>
    /// Defines the _clampedY
    /// </summary>
    private double _clampedY;

    /// <summary>
    /// Defines the _originalMousePosition
    /// </summary>
    private Point _originalMousePosition;

    /// <summary>
    /// Defines the _originalLineStartPoint
    /// </summary>
    private Point _originalLineStartPoint;

    /// <summary>
    /// Defines the _originalLineEndPoint
    /// </summary>
    private Point _originalLineEndPoint;

    /// <summary>
    /// Defines the _startArrowhead
    /// </summary>
    private Path? _startArrowhead;

    /// <summary>
    /// Defines the _endArrowhead
    /// </summary>
    private Path? _endArrowhead;

    /// <summary>
    /// Defines the _arrowheadSize
    /// </summary>
    private double _arrowheadSize;
    /// <summary>
    /// The mode is set by a press or by a selection hit, and HandlePointerMoved reads it to decide
    /// which part of the line a drag changes.
    /// </summary>
    private InteractionMode _currentInteractionMode;

    /// <summary>
    /// Defines the _cursorGeoPosition
    /// </summary>
    private Dictionary<string, double> _cursorGeoPosition;


    /// <summary>
    /// Defines the InteractionMode
    /// </summary>
    private enum InteractionMode
    {
        None,
        DrawingNewLine,
        DraggingStartPoint,
        DraggingEndPoint,
        MovingShape
    }


    #region CTor
    /// <summary>
    /// Initializes a new instance of the <see cref="LineShape"/> class.
    /// </summary>
    public LineShape(Guid? id = null)
    {
        // A missing id gets a fresh Guid; a supplied id is kept, so a line restored from stored
        // data can keep its identity.
        if (id == null)
        {
            SetId(Guid.NewGuid());
        }
        else
        {
            SetId(id.Value);
        }
        ViewVisibility = new List<string>();
        _line = new Avalonia.Controls.Shapes.Line();
        
        _currentInteractionMode = InteractionMode.None;
        InitNewShape();
    }
    #endregion

    #region Public - private methods
    ///<inheritdoc/>
    public override void OnShapeInit()
    {
        // The arrowheads are created before the label is built; both need DrawingCanvas to be
        // non-null at this point, because they add their controls to it.
        InitializeArrowheads();
        AddOrUpdateTextInfos();
    }

    /// <summary>
    /// Both endpoints start at longitude and latitude zero, so the distance calculation has valid
    /// keys even before the first press.
    /// </summary>
    private Dictionary<string, double> _startPointGeoMeter = new Dictionary<string, double>() { ["Long"] = 0, ["Lat"] = 0 };
    private Dictionary<string, double> _endPointGeoMeter = new Dictionary<string, double>() { ["Long"] = 0, ["Lat"] = 0 };

    private void InitNewShape()
    {
        Name = "Line";
        ShapeName = "Line";
        IsAutoInfoTextOn = true;
        ZIndex = 3;
        _line = new Avalonia.Controls.Shapes.Line
        {
            Stroke = Brushes.Black,
            StrokeThickness = 2,
            StrokeDashArray = new AvaloniaList<double> { 0, 0 },
            StrokeDashOffset = 0,
            ZIndex = ZIndex
        };
        _currentInteractionMode = InteractionMode.None;
        // Rebuilding the label after every layout pass keeps its position, angle and text in step
        // with the line, even when the line changes outside the pointer handlers.
        _line.LayoutUpdated += _line_LayoutUpdated;
    }

    private void _line_LayoutUpdated(object? sender, EventArgs e)
    {
        AddOrUpdateTextInfos();
    }

    private void InitializeArrowheads()
    {
        _arrowheadSize = 5;
        _startArrowhead = new Path { Fill = Brushes.Black, ZIndex = ZIndex };
        _endArrowhead = new Path { Fill = Brushes.Black, ZIndex = ZIndex };
        // Registering the paths as associated with the shape lets code that handles the shape as a
        // whole reach them as well.
        AssociatedPaths.Add(_startArrowhead);
        AssociatedPaths.Add(_endArrowhead);

        // The Contains checks keep the same path from being added to the canvas twice.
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

    ///<inheritdoc/>
    public override Control GetDrawableElement()
    {
        return _line;
    }

    /// <summary>
    /// Gets the clamp values for the coordinate system of the DrawingCanvas
    /// </summary>
    /// <param name="currentMousePosition">The <see cref="Point"/>currentMousePosition</param>
    private Dictionary<string, double> GetClampValues(Point currentMousePosition)
    {
        // The clamped canvas coordinates are kept in fields because
        // DrawNewOrUpdateLineWithinCanvas reads them later, so this must run before that method on
        // each move.
        _clampedX = Math.Max(0, Math.Min(currentMousePosition.X, DrawingCanvas.Bounds.Width));
        _clampedY = Math.Max(0, Math.Min(currentMousePosition.Y, DrawingCanvas.Bounds.Height));
        return ConvertPointToGeoDegrees(new Point(_clampedX, _clampedY), null);
    }

    ///<inheritdoc/>
    public override bool HandlePointerPressed(Point currentMousePosition, PointerPointProperties mouseProperties)
    {
        if (_currentInteractionMode != InteractionMode.None)
        {
            return false;
        }

        // Both endpoints point to the same dictionary until a move assigns a new one to one of
        // them, so a new line starts with zero length.
        _cursorGeoPosition = GetClampValues(currentMousePosition);
        _startPointGeoMeter = _cursorGeoPosition;
        _endPointGeoMeter = _cursorGeoPosition;
        _currentInteractionMode = InteractionMode.DrawingNewLine;
        Redraw();
        return true;
    }

    ///<inheritdoc/>
    public override void HandlePointerMoved(Point currentMousePosition)
    {
        // The cursor is clamped and converted on every move, whatever the mode, so the canvas
        // fields are current before the switch uses them.
        _cursorGeoPosition = GetClampValues(currentMousePosition);
        switch (_currentInteractionMode)
        {
            // Drawing a new line and dragging the end point both move only the end point; dragging
            // the start point moves only the start.
            case InteractionMode.DrawingNewLine:
                DrawNewOrUpdateLineWithinCanvas(true);
                break;
            case InteractionMode.DraggingStartPoint:
                DrawNewOrUpdateLineWithinCanvas(false);
                break;
            case InteractionMode.DraggingEndPoint:
                DrawNewOrUpdateLineWithinCanvas(true);
                break;
            case InteractionMode.MovingShape:
                MovingLineWithinCanvas(currentMousePosition);
                break;
            default:
                break;
        }
        // The label and arrowheads are refreshed after any mode, including None, so they stay
        // correct even when nothing was dragged.
        AddOrUpdateTextInfos();
        UpdateArrowheads();
    }

    /// <summary>
    /// The DrawNewOrUpdateLineWithinCanvas
    /// </summary>
    /// <param name="endpoint">The endpoint<see cref="bool"/></param>
    private void DrawNewOrUpdateLineWithinCanvas(bool endpoint)
    {
        // The new canvas point is turned into a geographic point, and Redraw turns it back into
        // canvas points, so what is drawn always comes from the geographic state.
        if (endpoint)
        {
            _line.EndPoint = new Point(_clampedX, _clampedY);
            _endPointGeoMeter = ConvertPointToGeoDegrees(_line.EndPoint, null);
        }
        else
        {
            _line.StartPoint = new Point(_clampedX, _clampedY);
            _startPointGeoMeter = ConvertPointToGeoDegrees(_line.StartPoint, null);
        }

        Redraw();
    }

    /// <summary>
    /// The MovingLineWithinCanvas
    /// </summary>
    /// <param name="currentMousePosition">The currentMousePosition<see cref="Point"/></param>
    private void MovingLineWithinCanvas(Point currentMousePosition)
    {
        // The offset is measured from the press position captured in IsSelectedPointInShape and
        // applied to the endpoints saved at that moment, so the movement does not add up from one
        // move to the next.
        var deltaX = currentMousePosition.X - _originalMousePosition.X;
        var deltaY = currentMousePosition.Y - _originalMousePosition.Y;
        var newStartX = _originalLineStartPoint.X + deltaX;
        var newStartY = _originalLineStartPoint.Y + deltaY;
        var newEndX = _originalLineEndPoint.X + deltaX;
        var newEndY = _originalLineEndPoint.Y + deltaY;

        // Clamping the coordinates to be within canvas bounds
        newStartX = Math.Max(0, Math.Min(newStartX, DrawingCanvas.Bounds.Width));
        newStartY = Math.Max(0, Math.Min(newStartY, DrawingCanvas.Bounds.Height));
        newEndX = Math.Max(0, Math.Min(newEndX, DrawingCanvas.Bounds.Width));
        newEndY = Math.Max(0, Math.Min(newEndY, DrawingCanvas.Bounds.Height));

        // Ensure the line doesn't move outside of the canvas bounds
        var maxDeltaX = Math.Min(deltaX, DrawingCanvas.Bounds.Width - Math.Max(_originalLineStartPoint.X, _originalLineEndPoint.X));
        maxDeltaX = Math.Max(maxDeltaX, -Math.Min(_originalLineStartPoint.X, _originalLineEndPoint.X));
        var maxDeltaY = Math.Min(deltaY, DrawingCanvas.Bounds.Height - Math.Max(_originalLineStartPoint.Y, _originalLineEndPoint.Y));
        maxDeltaY = Math.Max(maxDeltaY, -Math.Min(_originalLineStartPoint.Y, _originalLineEndPoint.Y));

        var newStartPoint = new Point(_originalLineStartPoint.X + maxDeltaX, _originalLineStartPoint.Y + maxDeltaY);
        var newEndPoint = new Point(_originalLineEndPoint.X + maxDeltaX, _originalLineEndPoint.Y + maxDeltaY);
        // Only geographic points are stored here; Redraw produces the new canvas positions from
        // them.
        _startPointGeoMeter = ConvertPointToGeoDegrees(newStartPoint, null);
        _endPointGeoMeter = ConvertPointToGeoDegrees(newEndPoint, null);
        Redraw();
    }

    ///<inheritdoc/>
    public override bool IsSelectedPointInShape(Point currentMousePosition, out Point closestPoint, out bool movingEntireShape, out bool resizingShape)
    {
        // The start point is tested first, so when both ends lie within the threshold of the
        // click, the start point is the one dragged.
        if (IsPointNearStartOrEndLine(currentMousePosition, _line.StartPoint))
        {
            closestPoint = _line.StartPoint;
            _currentInteractionMode = InteractionMode.DraggingStartPoint;
            CanvasControl.SetCursor(StandardCursorType.Hand);
            movingEntireShape = false;
            resizingShape = true;
            return true;
        }

        if (IsPointNearStartOrEndLine(currentMousePosition, _line.EndPoint))
        {
            closestPoint = _line.EndPoint;
            _currentInteractionMode = InteractionMode.DraggingEndPoint;
            CanvasControl.SetCursor(StandardCursorType.Hand);
            movingEntireShape = false;
            resizingShape = true;
            return true;
        }

        // The drag start is saved here because MovingLineWithinCanvas measures every later move
        // from these saved positions.
        if (IsPointOnTheLine(currentMousePosition, out var closePoint))
        {
            _currentInteractionMode = InteractionMode.MovingShape;
            CanvasControl.SetCursor(StandardCursorType.SizeAll);
            _originalMousePosition = currentMousePosition;
            _originalLineStartPoint = _line.StartPoint;
            _originalLineEndPoint = _line.EndPoint;
            movingEntireShape = true;
            resizingShape = false;
            closestPoint = closePoint;
            return true;
        }

        closestPoint = default;
        movingEntireShape = false;
        resizingShape = false;
        return false;
    }

    /// <summary>
    /// The IsPointNearStartOrEndLine
    /// </summary>
    /// <param name="clickPosition">The clickPosition<see cref="Point"/></param>
    /// <param name="point">The point<see cref="Point"/></param>
    /// <returns>The <see cref="bool"/></returns>
    private bool IsPointNearStartOrEndLine(Point clickPosition, Point point)
    {
        // The test is a square box, not a circle, and its edges are excluded: with a threshold of
        // 10, an offset of (9,9) is a hit but (10,0) is not.
        return Math.Abs(clickPosition.X - point.X) < MagnetThreshold && Math.Abs(clickPosition.Y - point.Y) < MagnetThreshold;
    }

    /// <summary>
    /// The IsPointOnTheLine
    /// </summary>
    /// <param name="currentMousePosition">The currentMousePosition<see cref="Point"/></param>
    /// <returns>The <see cref="bool"/></returns>
    private bool IsPointOnTheLine(Point currentMousePosition, out Point closePoint)
    {
        var start = new Vector(_line.StartPoint.X, _line.StartPoint.Y);
        var end = new Vector(_line.EndPoint.X, _line.EndPoint.Y);
        var p = new Vector(currentMousePosition.X, currentMousePosition.Y);
        var d = end - start;
        // Lambda is the click's projection onto the segment as a fraction of its length; it is
        // clamped to 0..1, so clicks beyond either end are measured to that end. For example, with
        // ends (0,0) and (10,0) and a click at (4,3), lambda is 0.4, the closest point is (4,0)
        // and the distance is 3. For a zero-length line, 0/0 gives NaN, so the comparison is false
        // and the line is never hit.
        var lambda = Vector.Dot(p - start, d) / Vector.Dot(d, d);
        lambda = Math.Max(0, Math.Min(1, lambda));
        var closestPointOnLine = start + lambda * d;
        closePoint = new Point(closestPointOnLine.X, closestPointOnLine.Y);
        // Unlike the endpoint test, this uses the straight-line distance and counts a distance
        // equal to the threshold as a hit.
        return (p - closestPointOnLine).Length <= MagnetThreshold;
    }

    /// <summary>
    /// The UpdateArrowheads
    /// </summary>
    private void UpdateArrowheads()
    {
        var arrowheadStreamGeometryStart = CreateArrowheadGeometry(_line.StartPoint, _line.EndPoint, _arrowheadSize, true);
        // For a zero-length line no geometry can be built, so the method returns early and both
        // arrowheads keep their previous shape.
        if (arrowheadStreamGeometryStart == null)
        {
            return;
        }

        if (_startArrowhead != null)
        {
            _startArrowhead.Data = arrowheadStreamGeometryStart;
        }

        // The end arrowhead is built the same way, with the tip at the end point, pointing away
        // from the start.
        var arrowheadStreamGeometryEnd = CreateArrowheadGeometry(_line.EndPoint, _line.StartPoint, _arrowheadSize, false);
        if (arrowheadStreamGeometryEnd == null)
        {
            return;
        }

        if (_endArrowhead != null)
        {
            _endArrowhead.Data = arrowheadStreamGeometryEnd;
        }
    }

    /// <summary>
    /// Creates a triangle arrowhead geometry
    /// </summary>
    /// <param name="tip">The tip<see cref="Point"/></param>
    /// <param name="directionPoint">The other point of the line<see cref="Point"/></param>
    /// <param name="size">The size<see cref="double"/></param>
    /// <param name="isStart">if the start arrow is <see cref="bool"/> moving to <see cref="Point"/>endPoint</param>
    private static StreamGeometry? CreateArrowheadGeometry(Point tip, Point directionPoint, double size, bool isStart)
    {
        // The unit vector points from the tip back along the line, so the triangle's base lies
        // inside the line. With size 5, tip (0,0) and other point (10,0), the corners are (0,0),
        // (5,5) and (5,-5): a right-angled apex with a base 10 wide.
        var direction = new Vector(directionPoint.X - tip.X, directionPoint.Y - tip.Y);
        var length = direction.Length;
        if (length == 0)
        {
            return null;
        }

        direction /= length;
        var perpendicular = new Vector(-direction.Y, direction.X);

        var arrowPathPoint = tip + size * (direction + perpendicular);
        var arrowPathPoint2 = tip + size * (direction - perpendicular);
        var streamGeometry = new StreamGeometry();
        // The using declaration closes the geometry context when the method returns, which commits
        // the figure to the StreamGeometry before it is used.
        using var ctx = streamGeometry.Open();
        ctx.BeginFigure(tip, true);
        ctx.LineTo(arrowPathPoint);
        ctx.LineTo(arrowPathPoint2);
        ctx.EndFigure(true);
        return streamGeometry;
    }

    /// <summary>
    /// The AddOrUpdateTextInfos
    /// </summary>
    public override void AddOrUpdateTextInfos()
    {
        var midpoint = new Point((_line.StartPoint.X + _line.EndPoint.X) / 2, (_line.StartPoint.Y + _line.EndPoint.Y) / 2);
        // When the start lies to the right of the end, the raw angle points leftwards; adding 180
        // degrees keeps the text upright. For start (100,0) and end (0,0), 180 becomes 360, which
        // renders like 0.
        var flipped = _line.StartPoint.X > _line.EndPoint.X;
        var angle = CalculateLineAngle(_line.StartPoint, _line.EndPoint);
        if (flipped)
        {
            angle += 180;
        }

        var lineLength = Math.Sqrt(Math.Pow(_line.EndPoint.X - _line.StartPoint.X, 2) + Math.Pow(_line.EndPoint.Y - _line.StartPoint.Y, 2));

        // The label is created once, on the first call that finds no text blocks, and is added to
        // the canvas at that point; later calls only update it.
        if (AssociatedTextBlocks.Count == 0)
        {
            var lengthTextBlock = new TextBlock
            {
                ZIndex = ZIndex,
                FontSize = 12
            };

            DrawingCanvas.Children.Add(lengthTextBlock);
            AssociatedTextBlocks.Add(lengthTextBlock);
        }

        foreach (var textBlock in AssociatedTextBlocks)
        {
            UpdateTextBlockProperties(textBlock, lineLength, midpoint, angle);
        }
    }

    private void UpdateTextBlockProperties(TextBlock textBlock, double lineLength, Point midpoint, double angle)
    {
        var inputTextResult = string.Empty;
        // Limiting the label to the line's on-screen length keeps it from being wider than the
        // line.
        textBlock.MaxWidth = lineLength;
        if (IsAutoInfoTextOn)
        {
            // In auto mode the shown text carries an "m" suffix, while InfoText stores just the
            // number, so the last measured value remains as the text when auto mode is switched
            // off.
            inputTextResult = $"{UpdateLineLengthInMeters().ToString("F2", CultureInfo.InvariantCulture)}m";
            InfoText = UpdateLineLengthInMeters().ToString("F2", CultureInfo.InvariantCulture) ?? "";
        }
        else
        {
            inputTextResult = InfoText;
        }

        textBlock.Text = inputTextResult;
        textBlock.Measure(Size.Infinity);
        textBlock.Foreground = Brushes.Black; // Set the text color to black
        textBlock.TextAlignment = TextAlignment.Center; // Center the text
        // The text is measured before the padding and transform are set, so the half-height bottom
        // padding and the centring shift both use the plain text size.
        textBlock.Padding = new Thickness(0, 0, 0, textBlock.DesiredSize.Height / 2);
        // Apply the rotation to the text block
        var matrix = Matrix.Identity;
        var rotation = Matrix.CreateRotation(angle * Math.PI / 180); // Rotate text to be readable
        // The text is rotated to the line's angle and shifted back by half its measured width and
        // height, so it is centred on the midpoint set below.
        var translate = Matrix.CreateTranslation(-textBlock.DesiredSize.Width / 2, -textBlock.DesiredSize.Height / 2);
        matrix *= rotation;
        matrix *= translate;
        textBlock.RenderTransform = new MatrixTransform(matrix);
        Canvas.SetLeft(textBlock, midpoint.X);
        Canvas.SetTop(textBlock, midpoint.Y);
    }

    /// <summary>
    /// The CalculateLineAngle
    /// </summary>
    /// <param name="startPoint">The startPoint<see cref="Point"/></param>
    /// <param name="endPoint">The endPoint<see cref="Point"/></param>
    /// <returns>The <see cref="double"/></returns>
    private static double CalculateLineAngle(Point startPoint, Point endPoint)
    {
        var deltaX = endPoint.X - startPoint.X;
        var deltaY = endPoint.Y - startPoint.Y;
        // Atan2 returns degrees in the range -180 to 180; because screen Y grows downward,
        // positive angles turn clockwise, so (0,0) to (10,10) gives 45.
        return Math.Atan2(deltaY, deltaX) * (180 / Math.PI); // Convert radians to degrees
    }

    /// <summary>
    /// The UpdateLineLengthInMeters
    /// </summary>
    /// <returns>The <see cref="double"/></returns>
    private double UpdateLineLengthInMeters()
    {
        // A null endpoint gives a length of zero; an endpoint dictionary that lacks a "Long" or
        // "Lat" key makes the lookups below throw a KeyNotFoundException.
        if (_startPointGeoMeter == null)
            return 0;
        if (_endPointGeoMeter == null)
            return 0;
        var p1 = new[] { _startPointGeoMeter["Long"], _startPointGeoMeter["Lat"] };
        var p2 = new[] { _endPointGeoMeter["Long"], _endPointGeoMeter["Lat"] };
        // The dictionaries hold longitude before latitude, but the distance call takes latitude
        // first, which is why the indices are swapped.
        return ComputeDistance.VincentyDistance(p1[1], p1[0], p2[1], p2[0]);
    }

    ///<inheritdoc/>
    public override List<Point>? GetListOfShapePoints()
    {
        // The points are canvas coordinates taken from the drawn line, not the stored geographic
        // points.
        return new List<Point>
                    {
                        _line.StartPoint,
                        _line.EndPoint
                    };
    }

    ///<inheritdoc/>
    public override void AddPoint(List<Point>? points)
    {
        // The geographic endpoints are taken again from the line's current canvas points, which
        // makes the drawn position the new source of truth.
        _startPointGeoMeter = ConvertPointToGeoDegrees(_line.StartPoint, null);
        _endPointGeoMeter = ConvertPointToGeoDegrees(_line.EndPoint, null);
        UpdateArrowheads();
    }

    ///<inheritdoc/>
    public override void AddGeoPoint(List<Dictionary<string, double>> points)
    {
        // The list needs at least two entries: index 0 becomes the start and index 1 the end, and
        // any further entries are not read. The canvas line moves only at the next Redraw, so the
        // arrowheads are recomputed from the old line position here.
        _startPointGeoMeter = points[0];
        _endPointGeoMeter = points[1];
        UpdateArrowheads();
    }

    ///<inheritdoc/>
    public override void Redraw()
    {
        // The geographic endpoints are the stored state; each redraw rebuilds the canvas points
        // from them and then refreshes the arrowheads and label to match.
        var pointStart = ConvertGeoMeterToCanvasPointXy(_startPointGeoMeter, null);

        _line.StartPoint = new Point(pointStart.X, pointStart.Y);
        var pointEnd = ConvertGeoMeterToCanvasPointXy(_endPointGeoMeter, null);
        _line.EndPoint = new Point(pointEnd.X, pointEnd.Y);
        UpdateArrowheads();
        AddOrUpdateTextInfos();
    }

    ///<inheritdoc/>
    public override ShapeDto? ConvertToDTO()
    {
        // Only the geographic endpoints are exported.
        var points = new List<Dictionary<string, double>>
        {
            _startPointGeoMeter,
            _endPointGeoMeter,
        };
        // Besides the endpoints, only the name, visibility, stroke thickness and label settings
        // are exported; the arrowheads and label controls are rebuilt from these when the shape is
        // drawn again.
        var shape = new ShapeDto
        {
            ShapeName = ShapeName,
            Name = Name,
            ViewVisibility = ViewVisibility,
            Points = points,
            StrokeThickness = StrokeThickness,
            IsAutoInfoTextOn = IsAutoInfoTextOn,
            InfoText = InfoText,
        };
        return shape;
    }
    #endregion
}
