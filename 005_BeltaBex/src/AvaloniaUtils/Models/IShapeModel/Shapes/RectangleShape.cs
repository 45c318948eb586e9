/*
 * Implements a rectangle on a drawing canvas that the user draws by dragging, resizes by a corner
 * or edge, moves by its center cross, and rotates. The corners live in _points in a local frame
 * relative to Position and Rotation. UpdateShape maps them through the transformation matrix onto
 * the Avalonia Polygon, re-centers Position on the vertex average and refreshes the geographic
 * copies in _geoPoints. Control enters through HandlePointerPressed, which starts drawing, or
 * IsSelectedPointInShape, which picks resize or move and records the hit corner or edge.
 * HandlePointerMoved then dispatches on that mode. Redraw and AddGeoPoint rebuild canvas geometry
 * from geographic values, and ConvertToDTO exports them.
 */
using Avalonia;
using Avalonia.Controls.Shapes;
using Avalonia.Input;
using Avalonia.Media;
using Avalonia.Skia;
using BeltaBex.AvaloniaUtils.Models.IShapeModel.Bases;
using BeltaBex.AvaloniaUtils.Models.IShapeModel.DTO;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.Linq;
using static BeltaBex.AvaloniaUtils.Models.IShapeModel.Shapes.RectangleShape;

namespace BeltaBex.AvaloniaUtils.Models.IShapeModel.Shapes
{
  /// <summary>
  /// Corner order comes from drawing: index 0 is the press point, 1 is (mouse X, press Y), 2 is the
  /// mouse point and 3 is (press X, mouse Y). The hit-type names and edge numbering in the hit test
  /// assume that order.
  /// </summary>
  public class RectangleShape : DrawableBase
  {
    /// <summary>
    /// Geographic form of each canvas corner, rebuilt from the polygon in UpdateShape and read back
    /// by Redraw and ConvertToDTO.
    /// </summary>
    private List<Dictionary<string, double>> _geoPoints;
    /// <summary>
    /// Set by HandlePointerPressed and IsSelectedPointInShape, and read by HandlePointerMoved to
    /// choose between drawing, resizing and moving.
    /// </summary>
    private InteractionMode _currentInteractionMode;
    /// <summary>
    /// Canvas point where the drawing drag began; it stays as corner 0 while the opposite corner
    /// follows the mouse.
    /// </summary>
    private Point _initialStartShapePoint;
    /// <summary>
    /// Which corner or edge a resize drag moves; IsSelectedPointInShape sets it and
    /// ResizeRectangleWithinCanvas reads it.
    /// </summary>
    private RectangleHitType _rectangleHitType;
    private double _transparency = 1;
    /// <summary>
    /// Only its RGB is used, combined with alpha 0 to build the fully transparent fill.
    /// </summary>
    private Color _backgroundColor = new(a: 255, r: 255, g: 255, b: 255);
    private Color _strokeColor = new(a: 255, r: 0, g: 0, b: 0);
    private double _strokeThickness = 1;
    /// <summary>
    /// Corners in the local frame: canvas points mapped through the inverse of the matrix built
    /// from Position and Rotation.
    /// </summary>
    private List<Point> _points = new();
    private string RectangleId { get; set; } = Guid.NewGuid().ToString();
    private string RectangleTopId { get; set; } = Guid.NewGuid().ToString();
    private string RectangleLeftId { get; set; } = Guid.NewGuid().ToString();

    /// <summary>
    /// None is the only state in which HandlePointerPressed starts a new rectangle.
    /// </summary>
    private enum InteractionMode
    {
      None,
      DrawingNewRectangle,
      ResizingShape,
      MovingShape,
    }

    /// <summary>
    /// Corners are named by _points index (0 top-left, 1 top-right, 2 bottom-right, 3 bottom-left),
    /// and edges by the segment that starts at an index.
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
      BottomRightCorner,
    }


    /// <summary>
    /// A null id gets a fresh Guid; either way the shape starts as a degenerate rectangle with all
    /// corners at the origin.
    /// </summary>
    public RectangleShape(Guid? id = null)
    {
      if (!id.HasValue)
      {
        SetId(Guid.NewGuid());
      }
      else
      {
        SetId(id.Value);
      }

      _geoPoints = new List<Dictionary<string, double>>();
      InitNewShape();
    }

    /// <summary>
    /// Rebuilds the center cross, which InitNewShape also creates during construction.
    /// </summary>
    public override void OnShapeInit()
    {
      InitializeCross();
    }

    /// <summary>
    /// Sets up a placeholder polygon with four corners at (0, 0) so that index-based updates can
    /// assign _points[0] to _points[3] without growing the list.
    /// </summary>
    private void InitNewShape()
    {
      _points = new List<Point>
      {
        new(0, 0),
        new(0, 0),
        new(0, 0),
        new(0, 0)
      };

      IsShapeTextIsVisible = false;
      ShapeName = "Rectangle";
      Name = "Rectangle";
      _rectangleHitType = RectangleHitType.None;
      ViewVisibility = new List<String>();
      IsShapeCenterCrossIsRequired = true;
      ZIndex = 1;
      Polygon p = new()
      {
        Name = Name,
        Points = new List<Point>
        {
          new(0, 0),
          new(0, 0),
          new(0, 0),
          new(0, 0)
        },
        Stroke = new SolidColorBrush(ShapeStrokeColor),
        StrokeDashArray = StrokeDashArray,
        StrokeThickness = StrokeThickness,
        ZIndex = ZIndex
      };
      CurrentShape = p;
      // Alpha 0 makes the reported fill color invisible until SetBackgroundColor changes the
      // polygon's brush.
      ShapeFillColor = Color.FromArgb(0, 100, 100, 100);
      p.StrokeThickness = _strokeThickness;
      p.Stroke = new SolidColorBrush(_strokeColor);
      // Uses the stored white with alpha 0, so a new rectangle shows only its black one-pixel
      // outline.
      p.Fill = new SolidColorBrush(Color.FromArgb(0, _backgroundColor.R, _backgroundColor.G, _backgroundColor.B));
      InitializeCross();
    }

    /// <summary>
    /// Returns false while any interaction is in progress or the shape is not a polygon. Otherwise
    /// it collapses all four corners onto the press point and enters drawing mode.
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

      // Anchors the drag; DrawNewRectangleWithinCanvas builds every corner from this point and the
      // mouse.
      _initialStartShapePoint = currentMousePosition;
      _points[0] = currentMousePosition;
      _points[1] = currentMousePosition;
      _points[2] = currentMousePosition;
      _points[3] = currentMousePosition;
      _currentInteractionMode = InteractionMode.DrawingNewRectangle;
      return true;
    }

    /// <summary>
    /// Each mode updates the geometry, and the center cross is moved to the possibly new Position
    /// afterwards, whatever the mode.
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
    /// Builds an axis-aligned rectangle in canvas space between the anchor and the clamped mouse,
    /// centers Position on it, and stores the corners in the local frame.
    /// </summary>
    private void DrawNewRectangleWithinCanvas(Point currentMousePosition)
    {
      if (CurrentShape is not Polygon)
      {
        return;
      }

      // Clamping keeps the dragged corner inside the canvas, for example a mouse at (-5, 900) on a
      // 800x600 canvas becomes (0, 600).
      Point clampedMousePosition = new(Math.Clamp(currentMousePosition.X, 0, DrawingCanvas.Bounds.Width), Math.Clamp(currentMousePosition.Y, 0, DrawingCanvas.Bounds.Height));
      List<Point> pointsHolder = new()
      {
        _initialStartShapePoint,
        new Point(clampedMousePosition.X, _initialStartShapePoint.Y),
        clampedMousePosition,
        new Point(_initialStartShapePoint.X, clampedMousePosition.Y)
      };
      // Average of the four corners; for example, anchor (10, 20) and mouse (50, 80) give corners
      // (10,20), (50,20), (50,80), (10,80) and center (30, 50).
      var center = new Point(pointsHolder.Average(p => p.X), pointsHolder.Average(p => p.Y));
      SetPosition(center);
      // Position must be set before this matrix is built, so that local corners are relative to
      // the new center.
      SKMatrix inverseMatrix = CreateTransformationMatrix(Position.ToSKPoint(), Rotation)
          .Invert();
      List<SKPoint> convertedPoints = pointsHolder
          .Select(p => p.ToSKPoint())
          .Select(p => inverseMatrix.MapPoint(p))
          .ToList();

      _points[0] = new Point(convertedPoints[0].X, convertedPoints[0].Y);
      _points[1] = new Point(convertedPoints[1].X, convertedPoints[1].Y);
      _points[2] = new Point(convertedPoints[2].X, convertedPoints[2].Y);
      _points[3] = new Point(convertedPoints[3].X, convertedPoints[3].Y);

      UpdateShape();
    }

    /// <summary>
    /// Moves the hit corner or edge to the mouse in the local frame, then rejects the change if any
    /// resulting canvas corner would leave the canvas.
    /// </summary>
    private void ResizeRectangleWithinCanvas(Point currentMousePosition)
    {
      if (CurrentShape is not Polygon)
      {
        return;
      }

      // Syncs the polygon and re-centers the local frame before the mouse is converted, so the
      // conversion uses the current Position.
      UpdateShape();
      Point clampedMousePosition = new(Math.Clamp(currentMousePosition.X, 0, DrawingCanvas.Bounds.Width), Math.Clamp(currentMousePosition.Y, 0, DrawingCanvas.Bounds.Height));
      SKMatrix inverseMatrix = CreateTransformationMatrix(Position.ToSKPoint(), Rotation)
          .Invert();
      // Converting the mouse into the local frame lets every case set plain X or Y values while
      // keeping the rectangle square to its own rotation.
      SKPoint convertedMousePosition = inverseMatrix.MapPoint(clampedMousePosition.ToSKPoint());
      Point pointToAssign = new(convertedMousePosition.X, convertedMousePosition.Y);
      // A separate list copy, so the in-place corner edits below can be undone by swapping the
      // list back.
      List<Point> validPointsToUpdate = new(_points);
      switch (_rectangleHitType)
      {
        case RectangleHitType.None:
          {
            return;
          }

        // A corner drag moves its own corner fully and its two neighbours along one axis each. For
        // example, top-left moved to (-30, -25) sets corner 1's Y and corner 3's X to match, and
        // the opposite corner 2 stays fixed.
        case RectangleHitType.TopLeftCorner:
          {
            _points[0] = new Point(pointToAssign.X, pointToAssign.Y);
            _points[1] = new Point(_points[1].X, pointToAssign.Y);
            _points[3] = new Point(pointToAssign.X, _points[3].Y);
            break;
          }

        case RectangleHitType.TopRightCorner:
          {
            _points[0] = new Point(_points[0].X, pointToAssign.Y);
            _points[1] = new Point(pointToAssign.X, pointToAssign.Y);
            _points[2] = new Point(pointToAssign.X, _points[2].Y);
            break;
          }

        case RectangleHitType.BottomLeftCorner:
          {
            _points[0] = new Point(pointToAssign.X, _points[0].Y);
            _points[2] = new Point(_points[2].X, pointToAssign.Y);
            _points[3] = new Point(pointToAssign.X, pointToAssign.Y);
            break;
          }

        case RectangleHitType.BottomRightCorner:
          {
            _points[1] = new Point(pointToAssign.X, _points[1].Y);
            _points[2] = new Point(pointToAssign.X, pointToAssign.Y);
            _points[3] = new Point(_points[3].X, pointToAssign.Y);
            break;
          }

        case RectangleHitType.LeftEdge:
          {
            _points[0] = new Point(pointToAssign.X, _points[0].Y);
            _points[3] = new Point(pointToAssign.X, _points[3].Y);
            break;
          }

        // The new right corners take their Y from the left corners 0 and 3, so only the width
        // changes.
        case RectangleHitType.RightEdge:
          {
            _points[1] = new Point(pointToAssign.X, _points[0].Y);
            _points[2] = new Point(pointToAssign.X, _points[3].Y);
            break;
          }

        case RectangleHitType.TopEdge:
          {
            _points[0] = new Point(_points[0].X, pointToAssign.Y);
            _points[1] = new Point(_points[1].X, pointToAssign.Y);
            break;
          }

        case RectangleHitType.BottomEdge:
          {
            _points[2] = new Point(_points[2].X, pointToAssign.Y);
            _points[3] = new Point(_points[3].X, pointToAssign.Y);
            break;
          }
      }

      // Inverting the inverse gives back the forward matrix, which maps the edited local corners
      // onto the canvas for the bounds test.
      inverseMatrix = inverseMatrix.Invert();
      List<Point> transformedMousePositions = _points.Select(p => inverseMatrix.MapPoint(p.ToSKPoint()))
      .Select(p => new Point(p.X, p.Y)).ToList();
      // Even though the mouse was clamped, a rotated rectangle can still push a corner off the
      // canvas, so every corner is tested.
      bool anyPointOutOfBounds = transformedMousePositions.Any(point => !CheckPointWithinCanvas(point));
      if (anyPointOutOfBounds)
      {
        // Restores the pre-edit corners and skips UpdateShape, leaving the polygon as it was.
        _points = validPointsToUpdate;
        return;
      }

      UpdateShape();
    }

    /// <summary>
    /// Tests where the corners would land with the mouse as the new center. If any would be off the
    /// canvas the move is ignored, so the shape stops at the edge instead of being clamped.
    /// </summary>
    private void MoveRectangleWithinCanvas(Point currentMousePosition)
    {
      if (CurrentShape is not Polygon)
      {
        return;
      }

      // Uses the mouse as the matrix origin, so the trial corners are the local corners placed
      // around the mouse at the current rotation.
      var matrix = CreateTransformationMatrix(currentMousePosition.ToSKPoint(), GetRotation());
      List<Point> transformedMousePositions = _points.Select(p => matrix.MapPoint(p.ToSKPoint()))
      .Select(p => new Point(p.X, p.Y)).ToList();
      bool anyPointOutOfBounds = transformedMousePositions.Any(point => !CheckPointWithinCanvas(point));
      if (anyPointOutOfBounds)
      {
        return;
      }

      SetPosition(currentMousePosition);
      UpdateShape();
    }

    /// <summary>
    /// Hit-tests the canvas polygon in priority order: corners, then edges, then the center cross.
    /// The first match sets the interaction mode, hit type and cursor for the following pointer
    /// moves.
    /// </summary>
    public override bool IsSelectedPointInShape(Point currentMousePosition, out Point closestPoint, out bool movingEntireShape, out bool resizingShape)
    {
      IList<Point> shapeListOfPoints = (CurrentShape as Polygon).Points;
      for (var i = 0; i < shapeListOfPoints.Count; i++)
      {
        var firstPointIndex = i;
        var secondPointIndex = i + 1;

        // Wraps the last edge back to corner 0, so edge 3 is the segment from corner 3 to corner
        // 0.
        if (secondPointIndex == shapeListOfPoints.Count)
        {
          secondPointIndex = 0;
        }

        List<int> bothPoints = new();
        bothPoints.Add(firstPointIndex);
        bothPoints.Add(secondPointIndex);
        foreach (int bothPoint in bothPoints)
        {
          // Each edge's two endpoints are tested before that edge's segment, so within the same
          // edge a click inside MagnetThreshold of a corner resizes by corner rather than by edge.
          if ((currentMousePosition.ToSKPoint() - shapeListOfPoints[bothPoint].ToSKPoint())
            .Length < MagnetThreshold)
          {
            switch (bothPoint)
            {
              case 0:
                {
                  _rectangleHitType = RectangleHitType.TopLeftCorner;
                  break;
                }

              case 1:
                {
                  _rectangleHitType = RectangleHitType.TopRightCorner;
                  break;
                }

              case 2:
                {
                  _rectangleHitType = RectangleHitType.BottomRightCorner;
                  break;
                }

              case 3:
                {
                  _rectangleHitType = RectangleHitType.BottomLeftCorner;
                  break;
                }
            }

            if (_rectangleHitType == RectangleHitType.None)
            {
              CanvasControl.SetCursor(StandardCursorType.Arrow);
            }

            switch (bothPoint)
            {
              case 0:
                {
                  CanvasControl.SetCursor(StandardCursorType.TopLeftCorner);
                  break;
                }

              case 1:
                {
                  CanvasControl.SetCursor(StandardCursorType.TopRightCorner);
                  break;
                }

              case 2:
                {
                  CanvasControl.SetCursor(StandardCursorType.BottomRightCorner);
                  break;
                }

              case 3:
                {
                  CanvasControl.SetCursor(StandardCursorType.BottomLeftCorner);
                  break;
                }
            }

            _currentInteractionMode = InteractionMode.ResizingShape;
            movingEntireShape = false;
            resizingShape = true;
            closestPoint = shapeListOfPoints[bothPoint];
            return true;
          }
        }

        // Shortest distance from the mouse to the current edge; the out value is replaced below,
        // so an edge hit always reports (0, 0) as closestPoint.
        var distance = DistancePointToSegment(
           currentMousePosition,
           shapeListOfPoints[firstPointIndex],
           shapeListOfPoints[secondPointIndex], out closestPoint);
        bool isWithinDistance = distance < MagnetThreshold;
        if (isWithinDistance)
        {
          _currentInteractionMode = InteractionMode.ResizingShape;
          movingEntireShape = false;
          resizingShape = true;
          closestPoint = new Point();
          // The edge is named by its starting corner: 0→1 is top, 1→2 right, 2→3 bottom and 3→0
          // left. The cursor follows the axis that edge can move along.
          if (firstPointIndex == 0)
          {
            _rectangleHitType = RectangleHitType.TopEdge;
          }

          if (firstPointIndex == 1)
          {
            _rectangleHitType = RectangleHitType.RightEdge;
          }

          if (firstPointIndex == 2)
          {
            _rectangleHitType = RectangleHitType.BottomEdge;
          }

          if (firstPointIndex == 3)
          {
            _rectangleHitType = RectangleHitType.LeftEdge;
          }

          if (_rectangleHitType == RectangleHitType.None)
          {
            CanvasControl.SetCursor(StandardCursorType.Arrow);
          }

          switch (firstPointIndex)
          {
            case 0:
              {
                CanvasControl.SetCursor(StandardCursorType.SizeNorthSouth);
                break;
              }

            case 1:
              {
                CanvasControl.SetCursor(StandardCursorType.SizeWestEast);
                break;
              }

            case 2:
              {
                CanvasControl.SetCursor(StandardCursorType.SizeNorthSouth);
                break;
              }

            case 3:
              {
                CanvasControl.SetCursor(StandardCursorType.SizeWestEast);
                break;
              }
          }

          return true;
        }
      }

      Point centerPoint;
      // Reached only when no corner or edge is near; the cross area is checked last.
      if (IsClickNearCrossCenter(currentMousePosition, out centerPoint))
      {
        _currentInteractionMode = InteractionMode.MovingShape;
        CanvasControl.SetCursor(StandardCursorType.SizeAll);
        closestPoint = centerPoint;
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
    /// Reports a hit when the mouse lies in a square of half-width MagnetThreshold around the shape
    /// center, with the boundary included.
    /// </summary>
    public override bool IsClickNearCrossCenter(Point currentMousePosition, out Point centerPoint)
    {
      centerPoint = new Point();
      if (CurrentShape is not Polygon)
      {
        return false;
      }

      centerPoint = GetShapeCenterPoint();
      // Each axis is checked separately, so the test area is a square rather than the circle used
      // for corners. For example, with a threshold of 10, an offset of (10, 10) still counts as a
      // hit.
      var isXCoordWithinRange = Math.Abs(currentMousePosition.X - centerPoint.X) <= MagnetThreshold;
      if (!isXCoordWithinRange)
      {
        return false;
      }

      var isYCoordWithinRange = Math.Abs(currentMousePosition.Y - centerPoint.Y) <= MagnetThreshold;
      if (!isYCoordWithinRange)
      {
        return false;
      }

      return true;
    }

    /// <summary>
    /// Returns a new list of the polygon's canvas-space points, not the local-frame _points.
    /// </summary>
    public override List<Point> GetListOfShapePoints()
    {
      return (CurrentShape as Polygon)
      .Points.ToList();
    }

    public override void SetRotation(double angle)
    {
      if (CurrentShape is not Polygon)
      {
        return;
      }

      // Truncation drops the fraction toward zero, for example 45.9 becomes 45 and -12.7 becomes
      // -12, before the corners are re-projected.
      Rotation = Math.Truncate(angle);
      UpdateShape();
    }

    /// <summary>
    /// Rebuilds canvas geometry from the stored geographic values: first the center from
    /// GeoPosition, then the corners from _geoPoints, expressed relative to that center.
    /// </summary>
    public override void Redraw()
    {
      if ((CurrentShape as Polygon) == null)
      {
        return;
      }

      if (GeoPosition != null)
      {
        // Position is recomputed first because the inverse matrix below is built from it.
        Point reCalculatedPosition = ConvertGeoMeterToCanvasPointXy(point: GeoPosition);
        SetPosition(reCalculatedPosition);
      }

      if (_geoPoints != null && _geoPoints.Count > 0)
      {
        var recalculatedPoints = new List<Point>(_geoPoints
        .Select(p => ConvertGeoMeterToCanvasPointXy(point: p)));
        SKMatrix inverseMatrix = CreateTransformationMatrix(Position.ToSKPoint(), Rotation)
          .Invert();

        // Local corners are stored before the polygon is set from them with the forward matrix,
        // which keeps _points and the polygon in step.
        _points = recalculatedPoints
          .Select(p => p.ToSKPoint())
          .Select(p => inverseMatrix.MapPoint(p))
          .Select(p => new Point(p.X, p.Y)).ToList();

        (CurrentShape as Polygon).Points = new List<Point>(
          _points
          .Select(p => inverseMatrix.Invert().MapPoint(p.ToSKPoint()))
          .Select(p => new Point(p.X, p.Y))
          .ToList());
      }

      UpdateCenterCross(Position);
    }

    /// <summary>
    /// Projects local corners onto the polygon, re-centers Position on their average, and
    /// re-expresses the corners around the new center. The drawn shape does not move, but after a
    /// resize the local corners are again balanced around the origin.
    /// </summary>
    protected override void UpdateShape()
    {
      var polygon = CurrentShape as Polygon;
      if (polygon == null)
      {
        return;
      }

      // Skips the update when there are no corners, since the averages below need at least one
      // point.
      if (_points.Count() == 0)
      {
        return;
      }

      var transformationMatrix = CreateTransformationMatrix(Position.ToSKPoint(), Rotation);
      List<Point> updatedListOfPoints = new(
          _points
          .Select(p => transformationMatrix.MapPoint(p.ToSKPoint()))
          .Select(p => new Point(p.X, p.Y))
          .ToList());
      polygon.Points = updatedListOfPoints;
      // After a right-edge resize, for example, the average shifts right, so Position moves with
      // the visual center.
      var center = new Point(updatedListOfPoints.Average(p => p.X), updatedListOfPoints.Average(p => p.Y));
      SetPosition(center);
      transformationMatrix = CreateTransformationMatrix(Position.ToSKPoint(), Rotation)
          .Invert();
      // Re-derived from the polygon with the inverse of the matrix at the new Position, so _points
      // stays consistent with Position.
      _points = new(polygon.Points.Select(p => transformationMatrix.MapPoint(p.ToSKPoint())).Select(p => new Point(p.X, p.Y)));
      // Geographic corners are taken from canvas points, which lets Redraw recover the same canvas
      // shape from them later.
      _geoPoints = new(
        polygon.Points
        .Select(p =>
        {
          return ConvertPointToGeoDegrees(p);
        })
        .ToList());
      UpdateCenterCross(Position);
    }

    /// <summary>
    /// Returns null when the shape is not a polygon. Otherwise it exports styling, geographic
    /// corners, the geographic center and the rotation.
    /// </summary>
    public override ShapeDto ConvertToDTO()
    {
      if (CurrentShape is not Polygon polygon)
      {
        return null;
      }

      var matrix = CreateTransformationMatrix(Position.ToSKPoint(), Rotation);
      return new ShapeDto()
      {
        ShapeName = ShapeName,
        Name = Name,
        ViewVisibility = ViewVisibility,
        Points = _geoPoints,
        StrokeThickness = StrokeThickness,
        StrokeDashArray = StrokeDashArray,
        ShapeStrokeColor = ShapeStrokeColor,
        ShapeFillColor = ShapeFillColor,
        GeoPosition = ConvertPointToGeoDegrees(Position),
        Rotation = Rotation
      };
    }

    /// <summary>
    /// Converts geographic corners to canvas points, expresses them relative to the current
    /// Position and Rotation, and lets UpdateShape re-center. Resizing indexes corners 0 to 3, so
    /// four points in drawing order are expected.
    /// </summary>
    public override void AddGeoPoint(List<Dictionary<string, double>> points)
    {
      if (CurrentShape is not Polygon)
      {
        return;
      }

      var recalculatedPoints = new List<Point>(points
        .Select(p => ConvertGeoMeterToCanvasPointXy(point: p)));
      SKMatrix inverseMatrix = CreateTransformationMatrix(Position.ToSKPoint(), Rotation)
        .Invert();
      _points = new List<Point>(
        recalculatedPoints
        .Select(p => p.ToSKPoint())
        .Select(p => inverseMatrix.MapPoint(p))
        .Select(p => new Point(p.X, p.Y))
        .ToList());
      UpdateShape();
    }

    /// <summary>
    /// Position is kept at the vertex average by UpdateShape and DrawNewRectangleWithinCanvas, so
    /// this is the rectangle's center.
    /// </summary>
    protected override Point GetShapeCenterPoint()
    {
      if (CurrentShape is not Polygon)
      {
        return new Point();
      }

      return Position;
    }
    /// <summary>
    /// Does nothing until a drawable element exists. Otherwise it updates the canvas position and
    /// its geographic form together, so both stay in step.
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

    /// <summary>
    /// Pure white (any alpha) resets the fill to fully transparent and leaves the stroke as it is.
    /// Any other color hides the stroke and fills at alpha 127, for example red gives ARGB (127,
    /// 255, 0, 0).
    /// </summary>
    public void SetBackgroundColor(Color color)
    {
      if (color.R == 255 && color.G == 255 && color.B == 255)
      {
        (CurrentShape as Polygon).Fill = new SolidColorBrush(Color.FromArgb(0, _backgroundColor.R, _backgroundColor.G, _backgroundColor.B));
        return;
      }
      (CurrentShape as Polygon).StrokeThickness = 0;
      (CurrentShape as Polygon).Fill = new SolidColorBrush(Color.FromArgb(127, color.R, color.G, color.B));
    }
  }
}
