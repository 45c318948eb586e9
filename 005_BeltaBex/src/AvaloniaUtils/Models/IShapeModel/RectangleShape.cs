/*
 * Implements an interactive, rotatable rectangle drawn on an Avalonia canvas. A pointer press
 * anchors one corner, and pointer moves stretch the rectangle out from it. A later hit test on a
 * corner, an edge or the center cross switches the shape into resize or move mode, and each
 * pointer move is then routed by that mode. The four corners are kept in _points in a local frame
 * around Position; UpdateShape maps them through the Position/Rotation matrix into the Polygon's
 * canvas points, recenters Position on their average and stores geographic copies for Redraw and
 * export. Text labels are TextBlocks on the shared canvas, found again by GUID tags.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Transformation;
using Avalonia.Skia;
using Avalonia.Threading;
using BeltaBex.AvaloniaUtils.Models.IShapeModel.Bases;
using BeltaBex.AvaloniaUtils.Models.IShapeModel.DTO;
using SkiaSharp;

namespace BeltaBex.AvaloniaUtils.Models.IShapeModel;

public class RectangleShape : DrawableBase
{
    /// <summary>
    /// Selects what HandlePointerMoved does with each move: stretch a new rectangle, drag one
    /// corner or edge, or translate the whole shape.
    /// </summary>
    private enum InteractionMode
    {
        None,
        DrawingNewRectangle,
        ResizingShape,
        MovingShape
    }

    /// <summary>
    /// Which corner or edge the last hit test caught; ResizeRectangleWithinCanvas edits only the
    /// corners that this value names.
    /// </summary>
    private enum RectangleHitType
    {
        None,
        LeftEdge,
        TopEdge,
        RightEdge,
        BottomEdge,
        TopLeftCorner,
        TopRightCorner,
        BottomLeftCorner,
        BottomRightCorner
    }

    /// <summary>
    /// Gap in canvas units between the rectangle's top and the width label placed above it.
    /// </summary>
    private const double TextOffsetFromCenter = 25;
    /// <summary>
    /// Gap in canvas units between the rectangle's left side and the rotated height label.
    /// </summary>
    private const double TextOffsetFromLeft = 35;
    /// <summary>
    /// Every label this shape has added to DrawingCanvas, so they can be found apart from other
    /// canvas children.
    /// </summary>
    private readonly List<TextBlock> _associatedTextBlocks = [];
    /// <summary>
    /// One geographic dictionary per canvas corner, rewritten by each UpdateShape and turned back
    /// into canvas points by Redraw.
    /// </summary>
    private List<Dictionary<string, double>> _geoPoints;
    private InteractionMode _currentInteractionMode;
    /// <summary>
    /// Fixed corner of a rectangle being drawn; the opposite corner follows the pointer.
    /// </summary>
    private Point _initialStartShapePoint;
    private Point _moveStartOffset;
    private RectangleHitType _rectangleHitType;
    private string _displayName;

    /// <summary>
    /// Corners in the shape's local frame, not canvas coordinates; the matrix from Position and
    /// Rotation maps them onto the canvas. Index 0 is the drag start, 1 shares its Y, 2 is the far
    /// corner and 3 shares its X.
    /// </summary>
    private List<Point> _points = [];
    /// <summary>
    /// Each instance gets its own GUIDs, used as TextBlock Tags so that repeated label updates find
    /// and reuse the same TextBlock.
    /// </summary>
    private string RectangleId { get; set; } = Guid.NewGuid().ToString();
    private string RectangleTopId { get; set; } = Guid.NewGuid().ToString();
    private string RectangleLeftId { get; set; } = Guid.NewGuid().ToString();

    public RectangleShape(Canvas drawingCanvas, double scaleFactor, int magnetThreshold) : base(drawingCanvas, scaleFactor,
        magnetThreshold)
    {
        // Canvas, scale and threshold are assigned again after the base constructor, then
        // InitNewShape builds the polygon and the center cross.
        DrawingCanvas = drawingCanvas;
        ScaleFactor = scaleFactor;
        MagnetThreshold = magnetThreshold;
        _geoPoints = [];
        InitNewShape();
    }

    /// <summary>
    /// Resets the shape to a blank rectangle. All four corners start at the origin until
    /// HandlePointerPressed sets them.
    /// </summary>
    private void InitNewShape()
    {
        _points =
        [
            new Point(0, 0),
            new Point(0, 0),
            new Point(0, 0),
            new Point(0, 0)
        ];
        IsShapeTextIsVisible = false;
        ShapeName = "Rectangle";
        Name = "Rectangle";
        _rectangleHitType = RectangleHitType.None;
        ViewVisibility = [];
        IsShapeCenterCrossIsRequired = true;
        ZIndex = 2;

        // The fill brush is built from ShapeFillColor as it stands here; the gray assigned two
        // statements later does not reach this brush.
        Polygon polygon = new()
        {
            Fill = new SolidColorBrush(ShapeFillColor),
            Name = Name,
            Points =
            [
                new Point(0, 0),
                new Point(0, 0),
                new Point(0, 0),
                new Point(0, 0)
            ],
            Stroke = new SolidColorBrush(ShapeStrokeColor),
            StrokeDashArray = StrokeDashArray,
            StrokeThickness = StrokeThickness,
            ZIndex = ZIndex
        };
        CurrentShape = polygon;
        ShapeFillColor = Color.FromArgb(255, 100, 100, 100);
        // The cross is built after CurrentShape is set, and later calls to UpdateCenterCross move
        // it.
        InitializeCross();
    }

    /// <summary>
    /// Starts drawing only from idle mode and only when the shape is a Polygon. It collapses all
    /// four corners onto the press point, so the first move grows the rectangle from zero size.
    /// Returns false when the press is not consumed.
    /// </summary>
    public override bool HandlePointerPressed(Point currentMousePosition, PointerPointProperties mouseProperties)
    {
        if (_currentInteractionMode != InteractionMode.None)
        {
            return false;
        }

        if (CurrentShape is not Polygon)
        {
            return false;
        }

        // Later moves measure from this anchor; the corners written below are overwritten by the
        // first DrawNewRectangleWithinCanvas call.
        _initialStartShapePoint = currentMousePosition;
        _points[0] = currentMousePosition;
        _points[1] = currentMousePosition;
        _points[2] = currentMousePosition;
        _points[3] = currentMousePosition;

        _currentInteractionMode = InteractionMode.DrawingNewRectangle;
        return true;
    }

    /// <summary>
    /// Routes the move by the mode set on press or on a hit test. In idle mode only the cross is
    /// refreshed.
    /// </summary>
    public override void HandlePointerMoved(Point currentMousePosition)
    {
        switch (_currentInteractionMode)
        {
            case InteractionMode.DrawingNewRectangle:
                DrawNewRectangleWithinCanvas(currentMousePosition);
                break;
            case InteractionMode.ResizingShape:
                ResizeRectangleWithinCanvas(currentMousePosition);
                break;
            case InteractionMode.MovingShape:
                MoveRectangleWithinCanvas(currentMousePosition);
                break;
        }

        UpdateCenterCross(Position);
    }

    /// <summary>
    /// Builds an axis-aligned rectangle in canvas space from the anchor to the clamped pointer,
    /// centers Position on it, then stores the corners in the local frame through the inverse
    /// matrix.
    /// </summary>
    private void DrawNewRectangleWithinCanvas(Point currentMousePosition)
    {
        if (CurrentShape is not Polygon)
        {
            return;
        }

        // Clamping keeps the dragged corner on the canvas; with a canvas 800 wide, a pointer X of
        // 850 becomes 800 and a pointer X of -5 becomes 0.
        Point currentWhithinCanvasMousePosition = new(
            Math.Clamp(currentMousePosition.X, 0, DrawingCanvas.Bounds.Width),
            Math.Clamp(currentMousePosition.Y, 0, DrawingCanvas.Bounds.Height)
        );

        // Corner order matches _points: with anchor (10,20) and pointer (50,60) the corners are
        // (10,20), (50,20), (50,60), (10,60).
        List<Point> points =
        [
            _initialStartShapePoint,
            new Point(currentWhithinCanvasMousePosition.X, _initialStartShapePoint.Y),
            currentWhithinCanvasMousePosition,
            new Point(_initialStartShapePoint.X, currentWhithinCanvasMousePosition.Y)
        ];

        // For the example above, the average of the four corners is (30,40), which becomes
        // Position.
        Point center = new(points.Average(p => p.X), points.Average(p => p.Y));
        SetPosition(center);
        // The inverse must be built after SetPosition so that the local corners are taken relative
        // to the new center.
        SKMatrix inverseTransform = CreateTransformationMatrix(Position.ToSKPoint(), Rotation).Invert();
        List<SKPoint> shapePoints = points.Select(p => p.ToSKPoint()).Select(p => inverseTransform.MapPoint(p)).ToList();
        _points[0] = new Point(shapePoints[0].X, shapePoints[0].Y);
        _points[1] = new Point(shapePoints[1].X, shapePoints[1].Y);
        _points[2] = new Point(shapePoints[2].X, shapePoints[2].Y);
        _points[3] = new Point(shapePoints[3].X, shapePoints[3].Y);
        UpdateShape();
    }

    /// <summary>
    /// Moves the hit corner or edge in the local frame, so the shape stays a rectangle even when it
    /// is rotated. The change is rolled back if any resulting corner would leave the canvas.
    /// </summary>
    private void ResizeRectangleWithinCanvas(Point currentMousePosition)
    {
        if (CurrentShape is not Polygon)
        {
            return;
        }

        // Brings the Polygon and Position in line with _points before the pointer is mapped, so
        // the inverse matrix below uses the current center.
        UpdateShape();
        Point currentWhithinCanvasMousePosition = new(
            Math.Clamp(currentMousePosition.X, 0, DrawingCanvas.Bounds.Width),
            Math.Clamp(currentMousePosition.Y, 0, DrawingCanvas.Bounds.Height)
        );

        SKMatrix inverseTransform = CreateTransformationMatrix(Position.ToSKPoint(), Rotation).Invert();
        // The pointer in local coordinates, where the edges are axis-aligned, so one X or Y can be
        // copied into the neighbouring corners.
        SKPoint localCurrentMousePosition = inverseTransform.MapPoint(currentWhithinCanvasMousePosition.ToSKPoint());
        Point pointPos = new(localCurrentMousePosition.X, localCurrentMousePosition.Y);

        // A separate copy: the cases below replace elements of _points in place, and this copy
        // restores them if the bounds check fails.
        List<Point> oldShapePoints = new(_points);
        switch (_rectangleHitType)
        {
            case RectangleHitType.None:
                return;
            // Each corner case moves the dragged corner to the pointer and gives its two
            // neighbours the matching Y (same side) or X (same column). For example, TopLeft
            // changes corner 1's Y and corner 3's X.
            case RectangleHitType.TopLeftCorner:
                _points[0] = new Point(pointPos.X, pointPos.Y);
                _points[1] = new Point(_points[1].X, pointPos.Y);
                _points[3] = new Point(pointPos.X, _points[3].Y);
                break;
            case RectangleHitType.TopRightCorner:
                _points[0] = new Point(_points[0].X, pointPos.Y);
                _points[1] = new Point(pointPos.X, pointPos.Y);
                _points[2] = new Point(pointPos.X, _points[2].Y);
                break;
            case RectangleHitType.BottomLeftCorner:
                _points[0] = new Point(pointPos.X, _points[0].Y);
                _points[2] = new Point(_points[2].X, pointPos.Y);
                _points[3] = new Point(pointPos.X, pointPos.Y);
                break;
            case RectangleHitType.BottomRightCorner:
                _points[1] = new Point(pointPos.X, _points[1].Y);
                _points[2] = new Point(pointPos.X, pointPos.Y);
                _points[3] = new Point(_points[3].X, pointPos.Y);
                break;
            // Edge cases move only the two corners on that edge and only along the axis that edge
            // can move in.
            case RectangleHitType.LeftEdge:
                _points[0] = new Point(pointPos.X, _points[0].Y);
                _points[3] = new Point(pointPos.X, _points[3].Y);
                break;
            case RectangleHitType.RightEdge:
                _points[1] = new Point(pointPos.X, _points[0].Y);
                _points[2] = new Point(pointPos.X, _points[3].Y);
                break;
            case RectangleHitType.TopEdge:
                _points[0] = new Point(_points[0].X, pointPos.Y);
                _points[1] = new Point(_points[1].X, pointPos.Y);
                break;
            case RectangleHitType.BottomEdge:
                _points[2] = new Point(_points[2].X, pointPos.Y);
                _points[3] = new Point(_points[3].X, pointPos.Y);
                break;
        }

        // Inverting the inverse gives the local-to-canvas matrix again, so the edited corners can
        // be checked in canvas space.
        inverseTransform = inverseTransform.Invert();
        bool anyPointOutsideCanvas = _points.Select(p => inverseTransform.MapPoint(p.ToSKPoint()))
            .Select(shapePoint => new Point(shapePoint.X, shapePoint.Y)).ToList()
            .Any(point => !CheckPointWithinCanvas(point));
        if (anyPointOutsideCanvas)
        {
            // Restoring the copy leaves the previous size in place; the Polygon is not touched,
            // because UpdateShape is skipped.
            _points = oldShapePoints;
            return;
        }

        UpdateShape();
    }

    /// <summary>
    /// Tests the shape as if its center were at the pointer. If every corner stays on the canvas,
    /// Position jumps to the pointer and the shape is rebuilt; otherwise this move is ignored and
    /// the shape stays where it was.
    /// </summary>
    private void MoveRectangleWithinCanvas(Point currentMousePosition)
    {
        if (CurrentShape is not Polygon)
        {
            return;
        }

        // The matrix uses the pointer as the center, so the local _points give the corners the
        // shape would have after the move.
        SKMatrix transform = CreateTransformationMatrix(
            currentMousePosition.ToSKPoint(),
            GetRotation());
        bool shapePointsOutsideCanvas = _points
            .Select(p => transform.MapPoint(p.ToSKPoint()))
            .Select(shapePoint => new Point(shapePoint.X, shapePoint.Y))
            .ToList()
            .Any(point => !CheckPointWithinCanvas(point));
        if (shapePointsOutsideCanvas)
        {
            return;
        }

        SetPosition(currentMousePosition);
        UpdateShape();
    }

    /// <summary>
    /// Hit-tests the pointer against the shape in canvas coordinates and, on a hit, switches the
    /// interaction mode and records the hit type. Corners win over edges, and edges win over the
    /// center cross. Returns false, with resize and move flags both off, when nothing is within
    /// MagnetThreshold.
    /// </summary>
    public override bool IsSelectedPointInShape(Point currentMousePosition, out Point closestPoint,
        out bool movingEntireShape, out bool resizingShape)
    {
        // These are the transformed canvas corners that UpdateShape writes, so the hit test
        // follows rotation without reading _points.
        IList<Point> points = ((Polygon)CurrentShape).Points;

        int cornersAmount = points.Count;
        // Each step covers the side from corner i to corner i+1, wrapping 3 back to 0. That gives
        // sides 0-1 top, 1-2 right, 2-3 bottom and 3-0 left.
        for (int i = 0; i < cornersAmount; i++)
        {
            int index = i;
            int nextIndex = i + 1;
            if (nextIndex == cornersAmount)
            {
                nextIndex = 0;
            }

            List<int> list =
            [
                index,
                nextIndex
            ];
            // Both ends of the side are checked before the side itself, so a pointer near a corner
            // is reported as a corner and not as an edge.
            foreach (int corner in list)
            {
                SKPoint magneticPoint = currentMousePosition.ToSKPoint();
                SKPoint cornerPoint = points[corner].ToSKPoint();
                // Distance is Euclidean: with a threshold of 10, a pointer offset (6,7) from a
                // corner (length about 9.2) hits it, while (8,8) (about 11.3) does not.
                if ((magneticPoint - cornerPoint).Length < MagnetThreshold)
                {
                    // Corner names assume the rectangle was drawn from top-left to bottom-right,
                    // as in DrawNewRectangleWithinCanvas's corner order.
                    _rectangleHitType = corner switch
                    {
                        0 => RectangleHitType.TopLeftCorner,
                        1 => RectangleHitType.TopRightCorner,
                        2 => RectangleHitType.BottomRightCorner,
                        3 => RectangleHitType.BottomLeftCorner,
                        _ => _rectangleHitType
                    };

                    // The cursor change is queued on the UI thread and may run after this method
                    // returns. The mode and hit type are set right away.
                    Dispatcher.UIThread.InvokeAsync(() =>
                    {
                        if (_rectangleHitType == RectangleHitType.None)
                        {
                            DrawingCanvas.Cursor = new Cursor(StandardCursorType.Arrow);
                        }

                        switch (corner)
                        {
                            case 0:
                                DrawingCanvas.Cursor = new Cursor(StandardCursorType.TopLeftCorner);
                                break;
                            case 1:
                                DrawingCanvas.Cursor = new Cursor(StandardCursorType.TopRightCorner);
                                break;
                            case 2:
                                DrawingCanvas.Cursor = new Cursor(StandardCursorType.BottomRightCorner);
                                break;
                            case 3:
                                DrawingCanvas.Cursor = new Cursor(StandardCursorType.BottomLeftCorner);
                                break;
                        }
                    });

                    _currentInteractionMode = InteractionMode.ResizingShape;
                    _moveStartOffset = currentMousePosition;
                    movingEntireShape = false;
                    resizingShape = true;
                    closestPoint = points[corner];
                    return true;
                }
            }

            // Distance from the pointer to the segment from corner index to corner nextIndex; the
            // nearest point it reports is replaced below.
            float distance = DistancePointToSegment(currentMousePosition, points[index], points[nextIndex],
                out closestPoint);
            if (distance < MagnetThreshold)
            {
                _currentInteractionMode = InteractionMode.ResizingShape;
                _moveStartOffset = currentMousePosition;
                movingEntireShape = false;
                resizingShape = true;
                // For edge hits the caller receives a default Point rather than the nearest point
                // on the edge.
                closestPoint = new Point();

                if (index == 0)
                {
                    _rectangleHitType = RectangleHitType.TopEdge;
                }

                if (index == 1)
                {
                    _rectangleHitType = RectangleHitType.RightEdge;
                }

                if (index == 2)
                {
                    _rectangleHitType = RectangleHitType.BottomEdge;
                }

                if (index == 3)
                {
                    _rectangleHitType = RectangleHitType.LeftEdge;
                }

                Dispatcher.UIThread.InvokeAsync(() =>
                {
                    if (_rectangleHitType == RectangleHitType.None)
                    {
                        DrawingCanvas.Cursor = new Cursor(StandardCursorType.Arrow);
                    }

                    switch (index)
                    {
                        case 0:
                            DrawingCanvas.Cursor = new Cursor(StandardCursorType.SizeNorthSouth);
                            break;
                        case 1:
                            DrawingCanvas.Cursor = new Cursor(StandardCursorType.SizeWestEast);
                            break;
                        case 2:
                            DrawingCanvas.Cursor = new Cursor(StandardCursorType.SizeNorthSouth);
                            break;
                        case 3:
                            DrawingCanvas.Cursor = new Cursor(StandardCursorType.SizeWestEast);
                            break;
                    }
                });
                return true;
            }
        }

        // Reached only when no corner or edge is close. Grabbing the cross starts a move of the
        // whole shape.
        if (IsClickNearCrossCenter(currentMousePosition, out Point closestCenterPoint))
        {
            _currentInteractionMode = InteractionMode.MovingShape;
            Dispatcher.UIThread.InvokeAsync(() => DrawingCanvas.Cursor = new Cursor(StandardCursorType.SizeAll));
            _moveStartOffset = currentMousePosition;
            closestPoint = closestCenterPoint;
            movingEntireShape = true;
            resizingShape = false;
            return true;
        }

        closestPoint = new Point();
        movingEntireShape = false;
        resizingShape = false;
        return false;
    }

    /// <summary>
    /// Square test around Position: the pointer hits when both |dx| and |dy| are at most
    /// MagnetThreshold. With a threshold of 10, an offset of (8,9) hits and (11,0) misses.
    /// </summary>
    public override bool IsClickNearCrossCenter(Point currentMousePosition,
        out Point centerPoint)
    {
        centerPoint = new Point();
        if (CurrentShape is not Polygon)
        {
            return false;
        }

        centerPoint = GetShapeCenterPoint();
        double deltaX = Math.Abs(currentMousePosition.X - centerPoint.X);
        double deltaY = Math.Abs(currentMousePosition.Y - centerPoint.Y);
        if (!(deltaX <= MagnetThreshold) || !(deltaY <= MagnetThreshold))
        {
            return false;
        }

        _moveStartOffset = currentMousePosition;
        return true;
    }

    /// <summary>
    /// Builds the label texts and passes them on. The name line is added only when
    /// IsShapeTextIsVisible is set, and the width and height texts are empty strings here.
    /// </summary>
    public override void AddOrUpdateTextInfos()
    {
        if (CurrentShape is not Polygon)
        {
            return;
        }

        string infoText = string.Empty;
        string avgWidth = string.Empty;
        string avgHeight = string.Empty;

        if (IsShapeTextIsVisible)
        {
            infoText += $"{_displayName}\n";
        }

        AddOrUpdateRectangleDimensionLabel(avgWidth, true, RectangleTopId);
        AddOrUpdateRectangleDimensionLabel(avgHeight, false, RectangleLeftId);
        AddOrUpdateRectangleSurfaceLabel(infoText);
    }

    /// <summary>
    /// Finds the label by its Tag or creates one, then places it beside the shape. Width labels sit
    /// centered above the top edge; height labels are rotated 270 degrees about their own center
    /// and sit left of the shape, centered on its height.
    /// </summary>
    private void AddOrUpdateRectangleDimensionLabel(string labelText, bool isWidth, string measureId)
    {
        if (CurrentShape is not Rectangle)
        {
            return;
        }

        Rectangle? polygon = CurrentShape as Rectangle;
        // The lookup by Tag over all canvas TextBlocks lets repeated calls update one label
        // instead of adding another.
        TextBlock textBlock = DrawingCanvas.Children.OfType<TextBlock>()
            .FirstOrDefault(tb => tb.Tag as string == measureId);
        if (textBlock == null)
        {
            textBlock = new TextBlock
            {
                Tag = measureId,
                Text = labelText,
                Foreground = Brushes.Black,
                TextAlignment = TextAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
                ZIndex = 2
            };
            if (isWidth)
            {
                // Measuring with unbounded size fills DesiredSize, which the centering math below
                // reads.
                textBlock.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                double centerX = Canvas.GetLeft(polygon) + polygon.Width / 2;
                double offsetY = Canvas.GetTop(polygon) - TextOffsetFromCenter;
                Canvas.SetLeft(textBlock, centerX - textBlock.DesiredSize.Width / 2);
                Canvas.SetTop(textBlock, offsetY);
                _associatedTextBlocks.Add(textBlock);
                DrawingCanvas.Children.Add(textBlock);
            }
            else
            {
                textBlock.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                textBlock.RenderTransform = new RotateTransform(270);
                textBlock.RenderTransformOrigin = new RelativePoint(0.5, 0.5, RelativeUnit.Relative);
                double offsetX = Canvas.GetLeft(polygon) - TextOffsetFromLeft;
                double centerY = Canvas.GetTop(polygon) + polygon.Height / 2;
                double offsetY = centerY - textBlock.DesiredSize.Height / 2;
                Canvas.SetLeft(textBlock, offsetX);
                Canvas.SetTop(textBlock, offsetY);
                _associatedTextBlocks.Add(textBlock);
                DrawingCanvas.Children.Add(textBlock);
            }
        }

        if (isWidth)
        {
            double offsetY = Canvas.GetTop(polygon) - TextOffsetFromCenter;
            textBlock.Text = labelText;
            textBlock.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            double centerX = Canvas.GetLeft(polygon) + polygon.Width / 2;
            // The new position is queued on the UI thread after Measure. The height branch below
            // sets its position right away.
            Dispatcher.UIThread.InvokeAsync(() =>
            {
                Canvas.SetLeft(textBlock, centerX - textBlock.DesiredSize.Width / 2);
                Canvas.SetTop(textBlock, offsetY);
            });
        }
        else
        {
            textBlock.Text = labelText;
            double offsetX = Canvas.GetLeft(polygon) - TextOffsetFromLeft;
            double centerY = Canvas.GetTop(polygon) + polygon.Height / 2;
            double offsetY = centerY - textBlock.DesiredSize.Height / 2;
            Canvas.SetLeft(textBlock, offsetX);
            Canvas.SetTop(textBlock, offsetY);
        }
    }

    /// <summary>
    /// Creates or updates the center label, found by RectangleId, and sets its text. The code shown
    /// here gives it no canvas position.
    /// </summary>
    private void AddOrUpdateRectangleSurfaceLabel(string labelText)
    {
        if (CurrentShape is not Polygon)
        {
            return;
        }

        TextBlock? textBlock = DrawingCanvas.Children.OfType<TextBlock>()
            .FirstOrDefault(tb => tb.Tag as string == RectangleId);
        if (textBlock == null)
        {
            textBlock = new TextBlock
            {
                Tag = RectangleId,
                Text = labelText,
                Foreground = Brushes.Black,
                TextAlignment = TextAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
                ZIndex = 2
            };
            textBlock.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            _associatedTextBlocks.Add(textBlock);
            DrawingCanvas.Children.Add(textBlock);
        }

        textBlock.Text = labelText;
        textBlock.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
    }

    /// <summary>
    /// Returns a copy of the canvas-space corners, not the local _points.
    /// </summary>
    public override List<Point> GetListOfShapePoints()
    {
        return ((Polygon)CurrentShape).Points.ToList();
    }

    public override void SetRotation(double angle)
    {
        if (CurrentShape is not Polygon)
        {
            return;
        }

        // Truncation drops the fraction toward zero: 45.9 becomes 45 and -12.7 becomes -12.
        // UpdateShape then rotates the local corners about Position by the new angle.
        Rotation = Math.Truncate(angle);
        UpdateShape();
    }

    /// <summary>
    /// Rebuilds canvas geometry from stored geographic data. The center comes from GeoPosition, the
    /// corners from _geoPoints, and the corners are re-expressed relative to the new Position
    /// before the Polygon is refreshed.
    /// </summary>
    public override void Redraw()
    {
        if (CurrentShape == null)
        {
            return;
        }

        Polygon? polygon = CurrentShape as Polygon;
        if (polygon == null)
        {
            return;
        }

        if (GeoPosition != null)
        {
            Point centerPoint = ConvertGeoMeterToCanvasPointXy(GeoPosition);
            SetPosition(centerPoint);
        }

        if (_geoPoints is { Count: > 0 })
        {
            List<Point> newPoints =
                new(_geoPoints.Select(p => ConvertGeoMeterToCanvasPointXy(p)));
            // The inverse uses the Position just set from GeoPosition, so the local corners fit
            // the converted center.
            SKMatrix inverseTransform = CreateTransformationMatrix(Position.ToSKPoint(), Rotation).Invert();
            _points = newPoints.Select(p => p.ToSKPoint()).Select(p => inverseTransform.MapPoint(p))
                .Select(shapePoint => new Point(shapePoint.X, shapePoint.Y)).ToList();
            // Mapping back through the forward matrix yields the same canvas points that were just
            // converted, now held in both frames.
            polygon.Points = new List<Point>(_points.Select(p => inverseTransform.Invert().MapPoint(p.ToSKPoint()))
                .Select(shapePoint => new Point(shapePoint.X, shapePoint.Y)).ToList());
        }

        UpdateCenterCross(Position);
    }

    /// <summary>
    /// Projects the local corners onto the canvas and recenters Position on their average. It then
    /// re-derives the local corners from that center, so they stay centered on Position after any
    /// edit. Last, it refreshes _geoPoints and the cross. Callers that edit _points rely on this
    /// step to make the change visible.
    /// </summary>
    protected override void UpdateShape()
    {
        if (CurrentShape is not Polygon polygon)
        {
            return;
        }

        SKMatrix transform = CreateTransformationMatrix(Position.ToSKPoint(), Rotation);
        List<Point> shapePoints = new(_points.Select(p => transform.MapPoint(p.ToSKPoint())).Select(shapePoint =>
            new Point(shapePoint.X, shapePoint.Y)));
        polygon.Points = shapePoints;

        Point center = new(shapePoints.Average(p => p.X), shapePoints.Average(p => p.Y));
        // Position must change before the inverse below is built, or the local corners would stay
        // offset from the new center.
        SetPosition(center);

        SKMatrix inverseTransform = CreateTransformationMatrix(Position.ToSKPoint(), Rotation).Invert();
        _points = new List<Point>(shapePoints.Select(p => inverseTransform.MapPoint(p.ToSKPoint()))
            .Select(shapePoint => new Point(shapePoint.X, shapePoint.Y)).ToList());
        // The geographic corners come from the canvas points, which Redraw later converts back.
        _geoPoints = new List<Dictionary<string, double>>(polygon.Points.Select(p => ConvertPointToGeoDegrees(p)));

        UpdateCenterCross(Position);
    }

    /// <summary>
    /// Exports the rectangle with canvas corners and center converted to geographic degrees, plus
    /// style and rotation. Returns null unless the shape is a Polygon.
    /// </summary>
    public override ShapeDto? ConvertToDTO()
    {
        if (CurrentShape == null)
        {
            return null;
        }

        if (CurrentShape is not Polygon polygon)
        {
            return null;
        }

        // The corners are rebuilt from _points and the current matrix rather than read from the
        // Polygon.
        SKMatrix transform = CreateTransformationMatrix(Position.ToSKPoint(), Rotation);
        List<Point> polygonPoints =
            new(_points.Select(p => transform.MapPoint(p.ToSKPoint())).Select(shapePoint =>
                new Point(shapePoint.X, shapePoint.Y)).ToList());

        ShapeDto? shapeDto = new()
        {
            ShapeName = ShapeName,
            Name = Name,
            ViewVisibility = ViewVisibility,
            Points = new List<Dictionary<string, double>>(
                polygonPoints.Select(p => ConvertPointToGeoDegrees(p))),
            StrokeThickness = StrokeThickness,
            StrokeDashArray = StrokeDashArray,
            ShapeStrokeColor = ShapeStrokeColor,
            ShapeFillColor = ShapeFillColor,
            GeoPosition = ConvertPointToGeoDegrees(Position),
            Rotation = Rotation
        };
        return shapeDto;
    }

    /// <summary>
    /// Replaces all four corners with the given geographic points. They are converted to the
    /// canvas, then into the local frame around the current Position, and UpdateShape recenters
    /// Position on them.
    /// </summary>
    public override void AddGeoPoint(List<Dictionary<string, double>> points)
    {
        if (CurrentShape is not Polygon)
        {
            return;
        }

        List<Point> newPoints = new(points.Select(p => ConvertGeoMeterToCanvasPointXy(p)));
        SKMatrix inverseTransform = CreateTransformationMatrix(Position.ToSKPoint(), Rotation).Invert();
        _points = new List<Point>(newPoints.Select(p => p.ToSKPoint()).Select(p => inverseTransform.MapPoint(p))
            .Select(shapePoint => new Point(shapePoint.X, shapePoint.Y)).ToList());
        UpdateShape();
    }

    protected override Point GetShapeCenterPoint()
    {
        // Gives the origin for a non-Polygon shape, which makes IsClickNearCrossCenter's test
        // measure against (0,0).
        return CurrentShape is not Polygon ? new Point() : Position;
    }

    /// <summary>
    /// Ignored when there is no drawable element. Otherwise it updates Position and GeoPosition
    /// together, so Redraw and export see a matching center.
    /// </summary>
    public override void SetPosition(Point position)
    {
        if (GetDrawableElement() == null)
        {
            return;
        }

        Position = position;
        GeoPosition = ConvertPointToGeoDegrees(position);
    }
}
