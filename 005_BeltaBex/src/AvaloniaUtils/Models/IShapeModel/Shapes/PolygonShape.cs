/*
 * Keeps an editable polygon surface in two forms: canvas points on an Avalonia Polygon and geo
 * points in _geoPoints. Canvas edits, such as dragging a vertex or moving the whole polygon,
 * change the Polygon first, and UpdateShape then regenerates _geoPoints from it. AddPoint,
 * AddGeoPoint and Redraw go the other way, rebuilding the canvas points from _geoPoints.
 * IsSelectedPointInShape tests a vertex first, then an edge or the centre cross, and records the
 * index or start offset that the move methods read afterwards.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using BeltaBex.AvaloniaUtils.Models.IShapeModel.Bases;
using BeltaBex.AvaloniaUtils.Models.IShapeModel.DTO;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BeltaBex.AvaloniaUtils.Models.IShapeModel.Shapes;

public class PolygonShape : DrawableBase
{
    /// <summary>
    /// Geo copy of the vertices, one dictionary per vertex in polygon order; Redraw rebuilds the
    /// canvas from it and ConvertToDTO saves it.
    /// </summary>
    private List<Dictionary<string, double>> _geoPoints;

    public PolygonShape(Guid? id = null)
    {
        if (id == null)
            SetId(Guid.NewGuid());
        else
            SetId((Guid)id);
        ViewVisibility = new List<string>();
        DisplayName = "Surface";
        InitNewShape();
    }

    #region Base Implementation

    /// <summary>
    /// Sets up the centre cross and a Polygon whose points come from ShapePoints; vertices arrive
    /// later through AddPoint or AddGeoPoint.
    /// </summary>
    private void InitNewShape()
    {
        ShapeName = "Surface";
        Name = "Surface";
        ZIndex = 1;
        IsShapeCenterCrossIsRequired = true;
        InitializeCross();
        IsShapeTextIsVisible = false;
        _geoPoints = new List<Dictionary<string, double>>();

        CurrentShape = new Polygon
        {
            Fill = new SolidColorBrush(ShapeFillColor, 1),
            Name = Name,
            Points = ShapePoints,
            Stroke = new SolidColorBrush(ShapeStrokeColor, 1),
            StrokeDashArray = StrokeDashArray,
            StrokeThickness = StrokeThickness,
            ZIndex = ZIndex
        };

        // Alpha 125 of 255 makes the fill roughly half transparent.
        ShapeFillColor = Color.FromArgb(125, 100, 100, 100);
    }

    protected override void UpdateShape()
    {
        if (CurrentShape is not Polygon polygon)
            return;

        // Assigning a copy changes the Points property itself, so Avalonia rebuilds the geometry
        // after the in-place index writes made by the move methods.
        polygon.Points = new List<Point>(polygon.Points);
        // The geo list is fully recomputed rather than patched, so after this call it has exactly
        // one entry per canvas vertex.
        _geoPoints = polygon.Points.Select(p => ConvertPointToGeoDegrees(p)).ToList();
    }

    protected override Point GetShapeCenterPoint()
    {
        if (CurrentShape is not Polygon polygon)
            return new Point();

        // The centre is the plain mean of the vertices: (0,0), (4,0) and (4,2) give about (2.67,
        // 0.67). Fewer than two points give (0,0).
        if (polygon.Points.Count >= 2)
            return new Point(polygon.Points.Average(p => p.X), polygon.Points.Average(p => p.Y));

        return new Point();
    }

    protected override void MovePointFromShapeWithinCanvas(Point newPosition)
    {
        // A target outside the canvas is ignored, leaving the vertex where it was.
        if (!CheckPointWithinCanvas(newPosition))
            return;

        if (CurrentShape is not Polygon polygon)
            return;
        // SelectedPointForMoveIndex is set by IsClickNearAPointFromShape, so a vertex hit test has
        // to come before this move.
        polygon.Points[SelectedPointForMoveIndex] = newPosition;
        UpdateShape();
        UpdateCenterCross(GetShapeCenterPoint());
    }

    /// <summary>
    /// Folosita doar de InsertPolygonMode
    /// </summary>
    /// <param name="points"></param>
    public override void AddPoint(List<Point> points)
    {
        if (CurrentShape is not Polygon polygon)
            return;

        // Points are stored only in geo form, and Redraw converts the whole list back, so the
        // canvas polygon gains them only through that round trip.
        _geoPoints.AddRange(points.Select(p => ConvertPointToGeoDegrees(p)));

        Redraw();
    }

    public override void AddGeoPoint(List<Dictionary<string, double>> points)
    {
        if (CurrentShape is not Polygon polygon)
            return;

        // Geo points are appended as given, without conversion, and then drawn by Redraw.
        _geoPoints.AddRange(points);

        Redraw();
    }

    #endregion Base Implementation

    public override List<Point> GetListOfShapePoints()
    {
        if (CurrentShape is not Polygon polygon)
            return new List<Point>();

        return polygon.Points.ToList();
    }

    /// <summary>
    /// Converts the shape to a ShapeDto object.
    /// </summary>
    /// <returns>A ShapeDto object representing the shape.</returns>
    public override ShapeDto ConvertToDTO()
    {
        // Exports the geo vertices, not the canvas ones.
        return new ShapeDto
        {
            ShapeName = ShapeName,
            Name = Name,
            ViewVisibility = ViewVisibility,
            Points = _geoPoints,
            StrokeThicknessName = StrokeThicknessName,
            StrokeThickness = StrokeThickness,
            StrokeDashArray = StrokeDashArray,
            ShapeFillColor = ShapeFillColor,
            ShapeStrokeColor = ShapeStrokeColor,
        };

    }

    #region Events Handling

    public override bool IsSelectedPointInShape(Point currentMousePosition, out Point closestPoint,
        out bool movingEntireShape, out bool resizingShape)
    {
        closestPoint = new Point();

        movingEntireShape = false;
        resizingShape = false;
        // Vertices are tested before edges, so a click close to a corner resizes the shape rather
        // than moving it whole.
        if (IsClickNearAPointFromShape(currentMousePosition, out var shapeCenterPoint))
        {
            CurrentInteractionMode = InteractionMode.MovingPoint;
            CanvasControl?.SetCursor(StandardCursorType.Arrow);

            MoveStartOffset = currentMousePosition;

            closestPoint = shapeCenterPoint;
            movingEntireShape = false;
            resizingShape = true;
            return true;
        }
        // The cross is tested only when no edge is near, because || stops at the first true
        // result; either way polyPoint holds the point that was found.
        if (IsClickNearALineFromShape(currentMousePosition, out var polyPoint) ||
            IsClickNearCrossCenter(currentMousePosition, out polyPoint))
        {
            CurrentInteractionMode = InteractionMode.MovingShape;
            CanvasControl?.SetCursor(StandardCursorType.SizeAll);

            MoveStartOffset = currentMousePosition;

            closestPoint = polyPoint;
            movingEntireShape = true;
            resizingShape = false;
            return true;
        }
        return false;
    }

    /// <summary>
    ///     Verifica daca mouse-ul este la distanta minima de un punct al formei.
    /// </summary>
    /// <param name="currentMousePosition"></param>
    /// <param name="closestPoint"></param>
    /// <returns></returns>
    private bool IsClickNearAPointFromShape(Point currentMousePosition, out Point closestPoint)
    {
        closestPoint = new Point();
        // Reset to -1 so that a miss leaves no vertex selected from an earlier hit.
        SelectedPointForMoveIndex = -1;

        var shapePolygon = CurrentShape as Polygon;

        // Returns at the first vertex in range, so where vertices overlap the lowest index wins.
        for (var i = 0; i < shapePolygon.Points.Count; i++)
            if (IsClickNearShapePoint(currentMousePosition, shapePolygon.Points[i]))
            {
                SelectedPointForMoveIndex = i;
                return true;
            }

        return false;
    }

    /// <summary>
    ///     Verifica daca mouse-ul este la distanta minima de o linie a formei.
    /// </summary>
    /// <param name="currentMousePosition"></param>
    /// <param name="closestPoint"></param>
    /// <returns></returns>
    private bool IsClickNearALineFromShape(Point currentMousePosition, out Point closestPoint)
    {
        var shapePolygon = CurrentShape as Polygon;


        closestPoint = new Point();
        var hasFound = false;
        for (var i = 0; i < shapePolygon.Points.Count; i++)
        {
            var startPoint = shapePolygon.Points[i];
            // The modulo closes the ring: with four vertices, the last edge runs from index 3 back
            // to 0.
            var endPoint = shapePolygon.Points[(i + 1) % shapePolygon.Points.Count];

            var element = ClosestPointOnLineSegment(currentMousePosition, startPoint, endPoint);
            // Every edge is checked, and the last one in range supplies closestPoint.
            if (IsClickNearShapePoint(currentMousePosition, element))
            {
                hasFound = true;
                closestPoint = element;
            }
        }
        return hasFound;
    }

    /// <summary>
    ///     Function applied on mouse move only if mouse click started within shape
    /// </summary>
    /// <param name="currentMousePosition"></param>
    protected override void MovePolygonWithinCanvas(Point currentMousePosition)
    {
        var shapePolygon = CurrentShape as Polygon;

        // Delta since the last handled move: offset (100, 100) and pointer (110, 95) give (10,
        // -5).
        var deltaPoint = new Point(currentMousePosition.X - MoveStartOffset.X,
            currentMousePosition.Y - MoveStartOffset.Y);
        // se aplica tot pe fiecare point
        var points = shapePolygon.Points
            .Select(p => new Point(p.X + deltaPoint.X, p.Y + deltaPoint.Y))
            .ToList();

        // All or nothing: if any shifted vertex would leave the canvas, nothing moves and
        // MoveStartOffset stays put, so the next move measures from the same spot.
        if (points.Any(point => !CheckPointWithinCanvas(point)))
            return;

        for (var i = 0; i < shapePolygon.Points.Count; i++)
            shapePolygon.Points[i] = points[i];

        // Advancing the offset makes each later delta incremental rather than measured from the
        // start of the drag.
        MoveStartOffset = currentMousePosition;

        UpdateShape();
        UpdateCenterCross(GetShapeCenterPoint());
    }

    /// <summary>
    /// Redraws the shape on the canvas.
    /// </summary>
    public override void Redraw()
    {
        if (CurrentShape is not Polygon polygon)
            return;
        // Canvas points are rebuilt entirely from _geoPoints, so any canvas edit not yet copied
        // there by UpdateShape is replaced.
        polygon.Points = new List<Point>(_geoPoints.Select(p => ConvertGeoMeterToCanvasPointXy(p)));
    }
    #endregion

}
