/*
 * Abstract base for shapes placed on an Avalonia canvas, holding their position both as canvas
 * pixels and as a latitude/longitude dictionary. AttachToCanvas adds the subclass's drawable
 * control to the canvas and then calls OnShapeInit, so subclass setup runs with DrawingCanvas
 * already set. Extra paths and text blocks a shape creates are tracked in AssociatedPaths and
 * AssociatedTextBlocks so that visibility changes and cleanup reach them together. Pixel/geo
 * conversion builds a bounding box through GeoImageModel from GeoScaleFactor and a cached geo
 * center, then scales by four times the pixel ratio. An optional center cross is built by
 * InitializeCross and then reshaped, shown and hidden by the cross methods.
 */
using Avalonia;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Path = Avalonia.Controls.Shapes.Path;
using Avalonia.Input;
using Avalonia.Media;
using CommunityToolkit.Mvvm.DependencyInjection;
using Microsoft.Extensions.Logging;
using BeltaBex.AvaloniaUtils.Models.IShapeModel.DTO;
using BeltaBex.AvaloniaUtils.Models.IShapeModel.Interface;
using BeltaBex.Interfaces;
using BeltaBex.Services.GeoImage.Model;
using BeltaBex.Services.ProjectManager;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace BeltaBex.AvaloniaUtils.Models.IShapeModel.Bases
{
    /// <summary>
    /// Pointer handling, drawing, point lists and rotation are left to subclasses; most virtual
    /// members here return empty or false defaults.
    /// </summary>
    public abstract class ShapeBase : IShapes
    {
        #region Private Members
        /// <summary>
        /// Both services are resolved from Ioc.Default when the shape is constructed, so the
        /// container must be configured first or GetRequiredService throws.
        /// </summary>
        readonly protected IProjectManager ProjectManager = Ioc.Default.GetRequiredService<IProjectManager>();
        readonly protected ILogger<ShapeBase> MyLogger = Ioc.Default.GetRequiredService<ILogger<ShapeBase>>();
        /// <summary>
        /// The cross paths start as empty Path objects so UpdateCenterCross and HideCenterCross can
        /// refer to them before InitializeCross has replaced them.
        /// </summary>
        private Path _crossHorizontal = new();
        private Path _crossVertical = new();
        private Guid _id;
        private Dictionary<string, double> _geoPosition;
        /// <summary>
        /// CurrentInteractionMode starts at None.
        /// </summary>
        public enum InteractionMode
        {
            None,
            DrawingNew,
            MovingPoint,
            MovingShape,
            ResizingShape
        }
        #endregion
        #region Public Members

        public List<Path> AssociatedPaths { get; set; } = new();
        public readonly List<TextBlock> AssociatedTextBlocks = new();
        public IBrush CrossColor { get; set; } = Brushes.Black;
        public bool IsShapeMeasurementIsVisible { get; set; } = true;
        public bool IsShapeTextIsVisible { get; set; } = true;
        public int CrossStrokeThickness { get; set; } = 2;
        public int CrossZIndex { get; set; } = 1500;
        public int MagnetThreshold { get; set; } = 10;
        public int ShapeCenterCrossSize { get; set; } = 5;
        public string StrokeThicknessName { get; set; } = "Thickness";
        public int TextOffsetFromCenter { get; set; } = 25;
        /// <summary>
        /// Starts at -1, which is outside any valid list index.
        /// </summary>
        public int SelectedPointForMoveIndex = -1;
        public string DisplayName = string.Empty;
        public Guid GetId() => _id;
        public void SetId(Guid id) => _id = id;
        public List<string> ViewVisibility { get; set; }
        public abstract ShapeDto ConvertToDTO();
        protected double GeoOffsetX { get; set; }
        protected double GeoOffsetY { get; set; }
        protected double GeoPixelRatioX { get; set; }
        protected double GeoPixelRatioY { get; set; }
        #endregion
        public double Rotation { get; set; }
        public double PreviousRotationDegrees = 0.0;
        public InteractionMode CurrentInteractionMode = InteractionMode.None;
        public Point MoveStartOffset = new();
        private List<double> geoPositionCenter;
        /// <summary>
        /// Holds whatever SetPosition or SetGeoPosition last stored; it can be null when the
        /// conversion found no project or geo data.
        /// </summary>
        public Dictionary<string, double> GeoPosition { get { return _geoPosition; } set { _geoPosition = value; } }
        public void SetMagnetTreshold(int treshold) => MagnetThreshold = treshold;
        public void SetProjectManager(IProjectManager projectManager) { }
        public virtual Canvas? DrawingCanvas { get; set; }
        public ICanvasControl? CanvasControl { get; set; }
        public bool IsFillColorIsVisible { get; set; }
        public bool IsShapeCenterCrossIsRequired { get; set; }
        public bool IsShapeRotationIsVisible { get; set; }
        public bool IsShapeStrokeDashArrayIsVisible { get; set; }
        public bool IsShapeStrokeThicknessIsVisible { get; set; }
        public double GeoScaleFactor { get; set; }
        public Point Position { get; set; }
        public double ScaleFactor { get; set; }
        public int ZIndex { get; set; }
        public string ShapeName { get; set; }
        public string Name { get; set; }
        public virtual AvaloniaList<double> StrokeDashArray { get; set; }
        public virtual Color ShapeStrokeColor { get; set; }
        public virtual Color ShapeFillColor { get; set; }
        public virtual double StrokeThickness { get; set; }
        public virtual double Diameter { get; set; }
        public virtual double FontSize { get; set; }
        public virtual string Text { get; set; }
        public void SetCanvasControl(ICanvasControl canvasControl) => CanvasControl = canvasControl;
        /// <summary>
        /// DrawingCanvas is assigned before OnShapeInit runs, so InitializeCross called from there
        /// passes its canvas check.
        /// </summary>
        public void AttachToCanvas(Canvas canvasControl)
        {
            DrawingCanvas = canvasControl;
            //first need to add/draw the ShapeControl because it is used to find other elements (right click and delete)
            DrawingCanvas.Children.Add(GetDrawableElement());
            OnShapeInit();
        }
        public abstract void OnShapeInit();
        public abstract void Redraw();
        /// <summary>
        /// Each call creates two new paths and appends them to AssociatedPaths and the canvas;
        /// paths from an earlier call stay in both. The paths have no geometry until
        /// UpdateCenterCross sets Data.
        /// </summary>
        protected void InitializeCross()
        {
            if (!IsShapeCenterCrossIsRequired)
                return;

            if (DrawingCanvas == null)
                return;

            _crossVertical = new Path
            {
                Stroke = CrossColor,
                StrokeThickness = CrossStrokeThickness,
                ZIndex = CrossZIndex,
                Name = "verticalCrossLine"
            };

            _crossHorizontal = new Path
            {
                Stroke = CrossColor,
                StrokeThickness = CrossStrokeThickness,
                ZIndex = CrossZIndex,
                Name = "horizontalCrossLine"
            };

            AssociatedPaths.Add(_crossHorizontal);
            AssociatedPaths.Add(_crossVertical);

            DrawingCanvas.Children.Add(_crossVertical);
            DrawingCanvas.Children.Add(_crossHorizontal);
        }
        /// <summary>
        /// Rebuilds both lines around the center with half-length ShapeCenterCrossSize. For center
        /// (100,50) and size 5 the vertical line runs (100,45) to (100,55) and the horizontal one
        /// (95,50) to (105,50).
        /// </summary>
        protected void UpdateCenterCross(Point centerPoint)
        {
            if (!IsShapeCenterCrossIsRequired)
            {
                return;
            }

            if (DrawingCanvas == null)
                return;

            var verticalLine = new StreamGeometry();
            using (StreamGeometryContext context = verticalLine.Open())
            {
                // The false argument makes each figure an unfilled open stroke.
                context.BeginFigure(new Point(centerPoint.X, centerPoint.Y - ShapeCenterCrossSize), false);
                context.LineTo(new Point(centerPoint.X, centerPoint.Y + ShapeCenterCrossSize));
            }

            var horizontalLine = new StreamGeometry();
            using (StreamGeometryContext context = horizontalLine.Open())
            {
                context.BeginFigure(new Point(centerPoint.X - ShapeCenterCrossSize, centerPoint.Y), false);
                context.LineTo(new Point(centerPoint.X + ShapeCenterCrossSize, centerPoint.Y));
            }

            _crossVertical.Data = verticalLine;
            _crossHorizontal.Data = horizontalLine;

            // Re-adds the lines if HideCenterCross removed them, which is how ShowCenterCross
            // brings the cross back.
            if (!DrawingCanvas.Children.Contains(_crossVertical))
            {
                DrawingCanvas.Children.Add(_crossVertical);
            }

            if (!DrawingCanvas.Children.Contains(_crossHorizontal))
            {
                DrawingCanvas.Children.Add(_crossHorizontal);
            }
        }
        /// <summary>
        /// The comparison is strict: with the default threshold 10, points (0,0) and (6,8) are
        /// exactly 10 apart and do not count as near.
        /// </summary>
        protected bool IsClickNearShapePoint(Point currentMousePosition, Point searchForThePoint)
        {
            var distance = DistanceFromPointToPoint(currentMousePosition, searchForThePoint);
            return distance < MagnetThreshold;
        }
        /// <summary>
        /// Edges count as inside, so X equal to the canvas width passes. DrawingCanvas must be set,
        /// since its Bounds are read directly.
        /// </summary>
        protected bool CheckPointWithinCanvas(Point newPosition)
        {
            return !(newPosition.X < 0 ||
                newPosition.Y < 0 ||
                newPosition.X > DrawingCanvas.Bounds.Width ||
                newPosition.Y > DrawingCanvas.Bounds.Height);
        }
        public virtual bool HandlePointerPressed(Point currentMousePosition, PointerPointProperties mouseProperties) => false;
        public virtual void HandlePointerMoved(Point currentMousePosition) { }
        public virtual bool IsSelectedPointInShape(Point currentMousePosition, out Point closestPoint, out bool movingEntireShape, out bool resizingShape)
        {
            closestPoint = new();
            movingEntireShape = false;
            resizingShape = false;
            return false;
        }
        public virtual Control? GetDrawableElement() => null;
        public virtual void AddOrUpdateTextInfos() { }
        public virtual List<Point> GetListOfShapePoints() => new();
        public virtual void SetRotation(double angle) { }
        public Point GetPosition() => Position;
        /// <summary>
        /// Returns without changing anything when there is no drawable element. Otherwise the
        /// control is moved, and GeoPosition is derived from the new pixel point and may be null.
        /// </summary>
        public virtual void SetPosition(Point position)
        {
            var drawingPathControl = GetDrawableElement();

            if (drawingPathControl == null)
                return;

            Canvas.SetLeft(drawingPathControl, position.X);
            Canvas.SetTop(drawingPathControl, position.Y);
            Position = position;
            GeoPosition = ConvertPointToGeoDegrees(position);
        }
        /// <summary>
        /// Only Position is updated here; unlike SetPosition, the drawable control is not moved on
        /// the canvas.
        /// </summary>
        public virtual void SetGeoPosition(Dictionary<string, double> geoPosition)
        {
            GeoPosition = geoPosition;
            var scaledPoint = ConvertGeoMeterToCanvasPointXy(geoPosition);
            Position = scaledPoint;
        }

        /// <summary>
        /// Recomputes from the current pixel Position instead of returning the stored GeoPosition,
        /// so the two can differ after SetGeoPosition.
        /// </summary>
        public virtual Dictionary<string, double> GetGeoPosition()
        {
            return ConvertPointToGeoDegrees(Position);
        }
        protected virtual void UpdateShape() { }
        public virtual void AddPoint(List<Point> points) { }

        public virtual bool IsClickNearCrossCenter(Point currentMousePosition, out Point centerPoint)
        {
            centerPoint = new();
            return false;
        }

        #region Points and Lines
        private static double DistanceFromPointToPoint(Point p1, Point p2) => Math.Sqrt(Math.Pow(p2.X - p1.X, 2) + Math.Pow(p2.Y - p1.Y, 2));
        /// <summary>
        /// Projects p onto the segment and clamps the result. For p=(5,5), p1=(0,0), p2=(10,0): dot
        /// product 50, squared length 100, param 0.5, result (5,0). A zero-length segment keeps
        /// param at -1 and returns p1.
        /// </summary>
        protected static Point ClosestPointOnLineSegment(Point p, Point p1, Point p2)
        {
            double dx = p.X - p1.X;
            double dy = p.Y - p1.Y;
            double lx = p2.X - p1.X;
            double ly = p2.Y - p1.Y;
            double dotProduct = dx * lx + dy * ly;
            double lineSegmentLengthSquared = lx * lx + ly * ly;

            double param = -1; // default to an invalid value, meaning p1 is the closest point
            if (lineSegmentLengthSquared != 0)
            {
                param = dotProduct / lineSegmentLengthSquared;
            }

            if (param < 0)
            {
                return p1; // p1 is the closest point
            }
            else if (param > 1)
            {
                return p2; // p2 is the closest point
            }
            else
            {
                return new Point(p1.X + param * lx, p1.Y + param * ly); // point on the line segment closest to p
            }
        }
        /// <summary>
        /// Standard 2D rotation about (centerX, centerY). Avalonia's Y axis points down, so
        /// positive angles turn clockwise on screen: (10,0) about (0,0) by 90 degrees gives about
        /// (0,10).
        /// </summary>
        protected Point RotatePoint(Point point, double centerX, double centerY, double rotationDegrees)
        {
            var angleRadians = rotationDegrees * Math.PI / 180;

            var cosTheta = Math.Cos(angleRadians);
            var sinTheta = Math.Sin(angleRadians);

            var translatedX = point.X - centerX;
            var translatedY = point.Y - centerY;

            var rotatedX = translatedX * cosTheta - translatedY * sinTheta;
            var rotatedY = translatedX * sinTheta + translatedY * cosTheta;

            return new Point(centerX + rotatedX, centerY + rotatedY);
        }
        #endregion
        #region Treat shape children
        public IEnumerable<TextBlock> GetDrawableTextElements() => AssociatedTextBlocks;
        public List<Path> GetDrawablePathElements() => AssociatedPaths;
        /// <summary>
        /// Only empties the tracking lists; the paths and text blocks remain in
        /// DrawingCanvas.Children.
        /// </summary>
        public virtual void CleanChildren()
        {
            AssociatedPaths.Clear();
            AssociatedTextBlocks.Clear();
        }
        #endregion

        /// <summary>
        /// Replaces the cached center used by both conversions. If it is never set, the first
        /// conversion copies the reference from CurrentGeoPosition, and a later replacement of that
        /// property is not seen until this is called.
        /// </summary>
        public void SetGeoPositionCenter(List<double> center)
        {
            geoPositionCenter = center;
        }

        /// <summary>
        /// Returns null when there is no project manager or the current geo position is empty. The
        /// conversion reads the field center, not the parameter of the same name.
        /// </summary>
        protected Dictionary<string, double> ConvertPointToGeoDegrees(
                                                        Point linePoint,
                                                        List<double>? geoPositionCenter = null)
        {
            if (ProjectManager== null)
                return null;

            if (!ProjectManager.CurrentProject.CurrentGeoPosition.Any())
                return null;

            if (this.geoPositionCenter == null)
            {
                this.geoPositionCenter = ProjectManager.CurrentProject.CurrentGeoPosition;
            }

            var geoImageModel = new GeoImageModel();
            var bboxProperties = geoImageModel.ComputeBBox(
                false,
                geoImageScaleFactor: GeoScaleFactor,
                geoPositionArray: this.geoPositionCenter.ToArray()
            );

            var geoOffsetX = bboxProperties["BoundingBox"][0];
            var geoOffsetY = bboxProperties["BoundingBox"][1];
            var geoPixelRatioX = bboxProperties["PixelRatio"][0];
            var geoPixelRatioY = bboxProperties["PixelRatio"][1];

            // Longitude grows with X, while latitude falls as Y grows because canvas Y points
            // down. With offset X 10, ratio 0.001 and X 250: 10 + 250*4*0.001 = 11.
            double currentLongitude = geoOffsetX + (linePoint.X * 4 * geoPixelRatioX);
            double currentLatitude = geoOffsetY - (linePoint.Y * 4 * geoPixelRatioY);
            var geoPoint = new Dictionary<string, double>() {
                { "Lat", currentLatitude },
                { "Long", currentLongitude },
            };
            return geoPoint;
        }
        /// <summary>
        /// Convert a geopoint in DD format to canvas picture point
        /// </summary>
        protected Point ConvertGeoMeterToCanvasPointXy(Dictionary<string, double> point,
                                                       List<double>? geoPositionCenter =null)
        {
            // Its guard checks GeoInformation, while the forward conversion checks
            // CurrentGeoPosition; either empty case yields (0,0) here.
            if (ProjectManager.CurrentProject.GeoInformation == null)
                return new();

            if (!ProjectManager.CurrentProject.GeoInformation.Any())
                return new();

            if (this.geoPositionCenter == null)
            {
                this.geoPositionCenter = ProjectManager.CurrentProject.CurrentGeoPosition;
            }

            var geoImageModel = new GeoImageModel();
            var bboxProperties = geoImageModel.ComputeBBox(
                false,
                geoImageScaleFactor: GeoScaleFactor,
                this.geoPositionCenter.ToArray()
            );

            var geoOffsetX = bboxProperties["BoundingBox"][0];
            var geoOffsetY = bboxProperties["BoundingBox"][1];
            var geoPixelRatioX = bboxProperties["PixelRatio"][0];
            var geoPixelRatioY = bboxProperties["PixelRatio"][1];

            // Inverse of ConvertPointToGeoDegrees: with offset 10 and ratio 0.001, longitude 11
            // gives (11-10)/0.004 = 250. The dictionary must contain "Long" and "Lat", or the
            // indexer throws KeyNotFoundException.
            var canvasX = (point["Long"] - geoOffsetX) / (4 * geoPixelRatioX);
            var canvasY = (geoOffsetY - point["Lat"]) / (4 * geoPixelRatioY);
            return new(canvasX, canvasY);
        }

        /// <summary>
        /// If the shape has no drawable element, its paths and text blocks keep their current
        /// visibility.
        /// </summary>
        public virtual void SetVisibility(bool isVisible)
        {
            var element = GetDrawableElement();
            if (element == null)
                return;

            element.IsVisible = isVisible;

            foreach (var text in AssociatedTextBlocks)
            {
                text.IsVisible = isVisible;
            }

            foreach (var path in AssociatedPaths)
            {
                path.IsVisible = isVisible;
            }
        }
        public virtual void AddGeoPoint(List<Dictionary<string, double>> points) { }
        public double GetRotation() => Rotation;
        /// <summary>
        /// PostConcat applies the matrices in call order: scale first, then rotation about the
        /// origin, then translation to position. CreateRotation takes radians, hence the degree
        /// conversion.
        /// </summary>
        protected SkiaSharp.SKMatrix CreateTransformationMatrix(SkiaSharp.SKPoint position,
                                                         double angleInDegrees = 0,
                                                         double scaleX = 1,
                                                         double scaleY = 1)
        {
            var transformationMatrix = SkiaSharp.SKMatrix.Identity;
            var translationMatrix = SkiaSharp.SKMatrix.CreateTranslation(position.X, position.Y);
            var rotationMatrix = SkiaSharp.SKMatrix.CreateRotation((float)(angleInDegrees * Math.PI / 180));
            var scaleMatrix = SkiaSharp.SKMatrix.CreateScale((float)scaleX, (float)scaleY);

            transformationMatrix = transformationMatrix.PostConcat(scaleMatrix);
            transformationMatrix = transformationMatrix.PostConcat(rotationMatrix);
            transformationMatrix = transformationMatrix.PostConcat(translationMatrix);

            return transformationMatrix;
        }
        protected double DistancePointToPoint(Point p1, Point p2) => Math.Sqrt(Math.Pow(p2.X - p1.X, 2) + Math.Pow(p2.Y - p1.Y, 2));
        /// <summary>
        /// Same projection as ClosestPointOnLineSegment, but it also returns the distance. For
        /// pt=(5,5) on segment (0,0)-(10,0): t=0.5, closest (5,0), distance 5. For pt=(15,3):
        /// t=1.5, closest is p2, distance about 5.83.
        /// </summary>
        protected double DistancePointToSegment(Point pt, Point p1, Point p2, out Point closest)
        {
            var dx = p2.X - p1.X;
            var dy = p2.Y - p1.Y;
            // A zero-length segment would make the t division below divide by zero, so the
            // distance to p1 is returned directly.
            if (dx == 0 && dy == 0)
            {
                // It's a point not a line segment.
                closest = p1;
                dx = pt.X - p1.X;
                dy = pt.Y - p1.Y;
                return Math.Sqrt(dx * dx + dy * dy);
            }

            // Calculate the t that minimizes the distance.
            var t = ((pt.X - p1.X) * dx + (pt.Y - p1.Y) * dy) / (dx * dx + dy * dy);

            // See if this represents one of the segment's 
            // end points or a point in the middle.
            if (t < 0)
            {
                closest = new Point(p1.X, p1.Y);
                dx = pt.X - p1.X;
                dy = pt.Y - p1.Y;
            }
            else if (t > 1)
            {
                closest = new Point(p2.X, p2.Y);
                dx = pt.X - p2.X;
                dy = pt.Y - p2.Y;
            }
            else
            {
                closest = new Point(p1.X + t * dx, p1.Y + t * dy);
                dx = pt.X - closest.X;
                dy = pt.Y - closest.Y;
            }

            return Math.Sqrt(dx * dx + dy * dy);
        }
        /// <summary>
        /// Does nothing when IsShapeCenterCrossIsRequired is false or there is no canvas; otherwise
        /// reshapes the cross at the shape center and adds it back if missing.
        /// </summary>
        public void ShowCenterCross() => UpdateCenterCross(GetShapeCenterPoint());
        /// <summary>
        /// Only detaches the cross lines from the canvas; they stay in AssociatedPaths.
        /// DrawingCanvas must not be null.
        /// </summary>
        public void HideCenterCross()
        {
            if (DrawingCanvas.Children.Contains(_crossVertical))
                DrawingCanvas.Children.Remove(_crossVertical);
            if (DrawingCanvas.Children.Contains(_crossHorizontal))
                DrawingCanvas.Children.Remove(_crossHorizontal);
        }
        /// <summary>
        /// Defaults to Position, the point SetPosition uses for Canvas.Left and Canvas.Top;
        /// subclasses can override it to return a true center.
        /// </summary>
        protected virtual Point GetShapeCenterPoint() => Position;
    }
}
