/*
 * Lets the user draw a closed boundary on the canvas point by point and then edit it. Drawing
 * starts as a Polyline whose last point follows the mouse; a left click near the first point swaps
 * it for a Polygon built from the clicked points. After that, single vertices or the whole shape
 * can be dragged. Each UpdateShape stores a geographic copy of the points in _geoPoints, and
 * Redraw and ConvertToDTO read that copy. HandlePointerPressed, IsSelectedPointInShape and
 * HandlePointerMoved share CurrentInteractionMode, MoveStartOffset and SelectedPointForMoveIndex
 * to route each pointer event.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using BeltaBex.AvaloniaUtils.Models.IShapeModel.Bases;
using BeltaBex.AvaloniaUtils.Models.IShapeModel.DTO;
using System.Collections.Generic;
using System.Linq;
using Avalonia.Controls.Shapes;
using Avalonia.Input;
using CommunityToolkit.Mvvm.Messaging;

namespace BeltaBex.AvaloniaUtils.Models.IShapeModel.Shapes
{
    public class TerrainLimitsShape : DrawableBase
    {
        /// <summary>
        /// Geographic form of the current points, one dictionary per point as made by
        /// ConvertPointToGeoDegrees; UpdateShape rebuilds it, and Redraw and ConvertToDTO read it.
        /// </summary>
        private List<Dictionary<string, double>> _geoPoints;
        public TerrainLimitsShape(Guid? id = null)
        {
            // Initialization logic for TerrainLimitsShape

            if (!id.HasValue)
            {
                SetId(Guid.NewGuid());
            }
            else
            {
                SetId(id.Value);
            }

            ViewVisibility = [];
            // Must run before Name is set below, because Name is copied from the polyline's name.
            InitNewPolylineShape();

            ShapePoints = [];
            _geoPoints = [];
            ShapeName = "TerrainLimits";
            Name = CurrentShape.Name;

            IsShapeMeasurementIsVisible = false;
            IsShapeTextIsVisible = false;

            ZIndex = 1;
        }

        private void InitNewPolylineShape()
        {
            var polyline = new Polyline
            {
                Fill = new SolidColorBrush(ShapeFillColor),
                Name = "Limite terrain",
                Points = [],
                StrokeDashArray = StrokeDashArray,
                StrokeThickness = 4,
                ZIndex = ZIndex,
                StrokeJoin = PenLineJoin.Round
            };

            CurrentShape = polyline;
            // This red colour becomes the stroke of the closed polygon in InitNewPolygonShape.
            ShapeStrokeColor = Color.FromArgb(255, 255, 0,0);
        }

        /// <summary>
        /// Used both when a drawing is closed and when saved points are loaded; the polygon takes
        /// the StrokeThickness property rather than the fixed 4 used while drawing.
        /// </summary>
        private void InitNewPolygonShape(List<Point>? points = null)
        {
            var polygon = new Polygon
            {
                Fill = new SolidColorBrush(ShapeFillColor),
                Name = "Limite terrain",
                Points = [],
                Stroke = new SolidColorBrush(ShapeStrokeColor),
                StrokeDashArray = StrokeDashArray,
                StrokeThickness = StrokeThickness,
                ZIndex = ZIndex,
                StrokeJoin = PenLineJoin.Round
            };

            CurrentShape = polygon;
            if (points != null)
                polygon.Points = points;
        }

        public override bool HandlePointerPressed(Point currentMousePosition, PointerPointProperties mouseProperties)
        {
            var hasFinishedInsertingParcelles = false;

            // The first press only switches into drawing mode and does not become a point; points
            // start with the next press.
            if (CurrentInteractionMode == InteractionMode.None)
            {
                CurrentInteractionMode = InteractionMode.DrawingNew;
                return false;
            }

            if (mouseProperties.IsLeftButtonPressed)
            {
                // Add a new point whenever the mouse is clicked
                if (ShapePoints.Count == 0)
                {
                    // The first click adds the point twice: index 0 stays fixed as the start, and
                    // the last entry is the rubber-band point that HandlePointerMoved keeps moving
                    // to the cursor.
                    ShapePoints.Add(currentMousePosition);
                    ShapePoints.Add(currentMousePosition);

                    UpdateShape();
                    return hasFinishedInsertingParcelles;
                }

                if (IsNearFirstPointOfPolygon(currentMousePosition))
                {
                    // Drops the rubber-band point so the polygon keeps only clicked points. The
                    // canvas must hold a child named PointIndicator or First throws.
                    ShapePoints.Remove(ShapePoints.Last());
                    DrawingCanvas.Children.First(child => child.Name == "PointIndicator").IsVisible = false;

                    // Create the final shape
                    DrawingCanvas.Children.Remove(CurrentShape);

                    // The polyline is removed and the polygon is added in its place, so from here
                    // on the editing code sees a Polygon.
                    InitNewPolygonShape(ShapePoints);
                    DrawingCanvas.Children.Add(CurrentShape);

                    UpdateShape();
                    hasFinishedInsertingParcelles = true;
                    CurrentInteractionMode = InteractionMode.None;
                    return hasFinishedInsertingParcelles;
                }
                else
                {
                    // The rubber-band point stays where it was clicked and a new last point is
                    // appended to follow the cursor.
                    ShapePoints.Add(currentMousePosition);
                }
            }

            if (mouseProperties.IsRightButtonPressed)
            {
                // Removing the rubber-band point makes the previously clicked point the last
                // entry, which the next move drags: [A, B, cursor] becomes [A, B] and B follows
                // the mouse, so B's click is undone. The count check always leaves at least two
                // entries.
                if (ShapePoints.Count > 2)
                { 
                    ShapePoints.RemoveAt(ShapePoints.Count - 1);
                }

                UpdateShape();
            }

            // True only on the press that closes the polygon.
            return hasFinishedInsertingParcelles;
        }
        
        public override void HandlePointerMoved(Point currentMousePosition)
        {
            switch (CurrentInteractionMode)
            {
                case InteractionMode.DrawingNew:
                    DrawingPolylineWithinCanvas(currentMousePosition);
                    UpdateShape();
                    break;
                case InteractionMode.MovingShape:
                    MovePolygonWithinCanvas(currentMousePosition);
                    AddOrUpdateTextInfos();
                    UpdateShape();
                    break;
                case InteractionMode.MovingPoint:
                    MovePointFromShapeWithinCanvas(currentMousePosition);
                    AddOrUpdateTextInfos();
                    UpdateShape();
                    break;
                case InteractionMode.None:
                case InteractionMode.ResizingShape:
                    UpdateShape();
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
        
        private void DrawingPolylineWithinCanvas(Point currentMousePosition)
        {
            // Update the last point of the polyline to the current mouse position
            if (ShapePoints.Count > 0)
            {
                ShapePoints[^1] = new Point(currentMousePosition.X, currentMousePosition.Y);
            }

            // The result is ignored; the call is made only to show or hide the closing indicator
            // at the start point.
            IsNearFirstPointOfPolygon(currentMousePosition);
        }

        protected override void MovePolygonWithinCanvas(Point currentMousePosition)
        {
            // Assumes the shape has already been closed into a Polygon; the null-forgiving access
            // below throws otherwise.
            var polyline = CurrentShape as Polygon;

            // The delta is measured from the last applied move, not from the start of the drag,
            // because MoveStartOffset moves forward after each step: offset (100,100) and cursor
            // (105,98) give a shift of (5,-2).
            var deltaPoint = new Point(
                currentMousePosition.X - MoveStartOffset.X,
                currentMousePosition.Y - MoveStartOffset.Y);

            // Check if each translated point is within the canvas boundaries
            var movedPolygonPoints = polyline!.Points
                .Select(p => new Point(p.X + deltaPoint.X, p.Y + deltaPoint.Y))
                .ToList();

            // Check if any part of the shape would be outside the canvas
            if (movedPolygonPoints.Any(point => !CheckPointWithinCanvas(point)))
            {
                // The move is all or nothing. If any vertex would leave the canvas, nothing
                // changes and MoveStartOffset stays put, so the next event measures from the same
                // anchor.
                return;
            }

            // Apply the translation to each point of the polygon
            for (var i = 0; i < polyline.Points.Count; i++)
            {
                polyline.Points[i] = movedPolygonPoints[i];
            }

            MoveStartOffset = currentMousePosition; // Update for next mouse-move event

            // UpdateShape must run first so _geoPoints holds the moved points before Redraw
            // rebuilds the polygon and ShapePoints from them.
            UpdateShape();
            Redraw();

            UpdateCenterCross(GetShapeCenterPoint());
        }

        protected override void MovePointFromShapeWithinCanvas(Point newPosition)
        {
            if (!CheckPointWithinCanvas(newPosition)) return;

            if (CurrentShape is not Polygon polygon) return;

            // SelectedPointForMoveIndex is the vertex picked by IsClickNearAPointFromShape. The
            // edit goes straight into the polygon's point list, and UpdateShape then refreshes
            // _geoPoints from it.
            polygon.Points[SelectedPointForMoveIndex] = newPosition;

            // Update shape after moving point ending two lines 
            UpdateShape();
            UpdateCenterCross(GetShapeCenterPoint());
        }

        private bool IsNearFirstPointOfPolygon(Point currentMousePosition)
        {
            // Check if the shape is a polyline
            if (CurrentShape is not Polyline) return false;

            // Check if there are at least three points

            if (ShapePoints.Count < 3) return false;

            // Reached only while drawing, with at least the start, one placed point and the rubber
            // band. Once the shape is a Polygon, the indicator is not touched here.
            var firstPoint = ShapePoints.First();
            var distanceToFirst = Math.Sqrt(Math.Pow(currentMousePosition.X - firstPoint.X, 2) +
                                            Math.Pow(currentMousePosition.Y - firstPoint.Y, 2));

            // Straight-line distance to the start: start (0,0) and cursor (3,4) are 5 apart, so
            // the shape snaps closed when MagnetThreshold is 5 or more.
            var hasFinishedInsertingParcelles = distanceToFirst <= MagnetThreshold;

            ShowClosedIndicatorForPolygon(hasFinishedInsertingParcelles, firstPoint);

            return hasFinishedInsertingParcelles;
        }

        public override bool IsSelectedPointInShape(
            Point currentMousePosition,
            out Point closestPoint,
            out bool movingEntireShape,
            out bool resizingShape)
        {
            closestPoint = default;
            movingEntireShape = false;
            resizingShape = false;

            // Vertices are tested before edges and the centre cross, so a click on a corner drags
            // that corner rather than the whole shape. In both cases MoveStartOffset is anchored
            // at the click, so the first move's delta is measured from there.
            if (IsClickNearAPointFromShape(currentMousePosition, out var closePoint))
            {
                CurrentInteractionMode = InteractionMode.MovingPoint;
                CanvasControl.SetCursor(StandardCursorType.Arrow);

                MoveStartOffset = currentMousePosition;

                closestPoint = closePoint;
                movingEntireShape = false;
                // A vertex drag is reported as resizing, not as moving the whole shape.
                resizingShape = true;
                return true;
            }

            if (IsClickNearALineFromShape(currentMousePosition, out var closestPointOnLine) ||
                IsClickNearCrossCenter(currentMousePosition, out closestPointOnLine))
            {
                CurrentInteractionMode = InteractionMode.MovingShape;
                CanvasControl.SetCursor(StandardCursorType.SizeAll);

                MoveStartOffset = currentMousePosition;

                closestPoint = closestPointOnLine;
                movingEntireShape = true;
                resizingShape = false;
                return true;
            }

            return false;
        }
        
        private bool IsClickNearAPointFromShape(Point currentMousePosition, out Point closestPoint)
        {
            closestPoint = default;
            // Reset so that a miss leaves no old vertex index for MovePointFromShapeWithinCanvas.
            SelectedPointForMoveIndex = -1;

            if (CurrentShape is not Polygon polygon)
            {
                return false;
            }

            for (var i = 0; i < polygon.Points.Count; i++)
            {
                // When several vertices are within reach, the first one in point order wins.
                if (!IsClickNearShapePoint(currentMousePosition, polygon.Points[i])) continue;

                SelectedPointForMoveIndex = i;
                closestPoint = polygon.Points[i];
                return true;
            }

            return false;
        }

        private bool IsClickNearALineFromShape(Point currentMousePosition, out Point closestPoint)
        {
            if (CurrentShape is not Polygon polygon)
            {
                closestPoint = default;
                return false;
            }

            closestPoint = default;
            var isClickNearALineFromShape = false;

            for (var i = 0; i < polygon.Points.Count; i++)
            {
                var startPoint = polygon.Points[i];
                // The modulo adds the closing edge from the last vertex back to the first: with
                // four vertices, i = 3 pairs index 3 with index 0.
                var endPoint = polygon.Points[(i + 1) % polygon.Points.Count]; // Wrap around to first point

                var closestPoints = ClosestPointOnLineSegment(
                    currentMousePosition,
                    startPoint,
                    endPoint);

                // The loop does not stop at a hit, so when several edges are near, the closest
                // point on the last such edge is returned.
                if (!IsClickNearShapePoint(currentMousePosition, closestPoints)) continue;

                isClickNearALineFromShape = true;
                closestPoint = closestPoints;
            }

            return isClickNearALineFromShape;
        }

        private void ShowClosedIndicatorForPolygon(bool isVisible, Point position)
        {
            var indicator = DrawingCanvas.Children.First(child => child.Name == "PointIndicator");

            if (isVisible)
            {
                // Shifts by half the indicator's size so that its centre, not its corner, sits on
                // the start point.
                Canvas.SetLeft(indicator, position.X - indicator.Width / 2);
                Canvas.SetTop(indicator, position.Y - indicator.Height / 2);

                indicator.IsVisible = true;
            }
            else
            {
                indicator.IsVisible = false;
            }
        }

        protected override void UpdateShape()
        {
            // Nothing to sync before the first point; this also skips a Polygon while ShapePoints
            // is empty.
            if (ShapePoints.Count == 0) return;

            if (CurrentShape is Polyline polyline)
            {
                // While drawing, ShapePoints is the source, so the polyline gets a fresh copy of
                // it.
                polyline.Points = [..ShapePoints];
                _geoPoints = polyline.Points.Select(p => ConvertPointToGeoDegrees(p)).ToList();
            }

            if (CurrentShape is Polygon polygon)
            {
                // For a closed polygon, its own points are the source, because vertex drags edit
                // them directly; they are copied into a new list rather than taken from
                // ShapePoints.
                polygon.Points = [..polygon.Points.ToList()];
                _geoPoints = polygon.Points.Select(p => ConvertPointToGeoDegrees(p)).ToList();
            }
        }

        public override void Redraw()
        {
            if (CurrentShape is not Polygon polygon) return;

            // Canvas positions are recomputed from the stored geographic points and ShapePoints is
            // synced to match, so the polygon follows whatever the conversion now gives. Does
            // nothing while still drawing.
            polygon.Points = new List<Point>(_geoPoints.Select(p => ConvertGeoMeterToCanvasPointXy(p)));
            ShapePoints = [..polygon.Points];
        }

        public override void AddGeoPoint(List<Dictionary<string, double>> points)
        {
            // Builds a fresh polygon for the loaded points; it becomes CurrentShape but is not
            // added to DrawingCanvas here.
            InitNewPolygonShape();

            if (CurrentShape is not Polygon polygon) return;

            polygon.Points = points.Select(p => ConvertGeoMeterToCanvasPointXy(p)).ToList();
            ShapePoints = [..polygon.Points];

            // ShapePoints was filled first so that UpdateShape does not return early; it then
            // recomputes _geoPoints from the converted canvas points.
            UpdateShape();
        }

        public override ShapeDto? ConvertToDTO()
        {
            // An unfinished drawing, still a Polyline, is not saved and yields null.
            if (CurrentShape is not Polygon currentShape)
            {
                return null;
            }

            var shapeDto = new ShapeDto
            {
                ShapeName = ShapeName,
                Name = Name,
                ViewVisibility = ViewVisibility,

                Points = _geoPoints,
                StrokeThickness = StrokeThickness,
                ShapeStrokeColor = ShapeStrokeColor,
            };

            return shapeDto;
        }

        public override List<Point> GetListOfShapePoints()
        {
            if (CurrentShape is Polyline polyline)
            {
                // While drawing, the live ShapePoints list itself is returned, rubber-band point
                // included; a closed polygon returns a copy.
                return ShapePoints;
            }

            if (CurrentShape is not Polygon polygon)
            {
                return [];
            }

            return [..polygon.Points];
        }
    }
}
