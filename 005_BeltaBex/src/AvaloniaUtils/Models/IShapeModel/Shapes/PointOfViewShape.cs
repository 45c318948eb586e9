/*
 * Draws a point-of-view marker on a canvas as separate children of DrawingCanvas: a small ellipse
 * at Position, a field-of-view wedge, a direction arrow with a chevron tip, and a text label.
 * Every part's geometry comes from two values, _size as the length unit and Rotation in degrees.
 * SetSize, SetRotation and pointer moves therefore all end in UpdateShape, which rebuilds the
 * polylines and re-places them around Position. OnShapeInit needs DrawingCanvas available, because
 * it adds the parts there before the first UpdateShape and Redraw. Redraw also re-derives Position
 * from GeoPosition when one is set, and ConvertToDTO saves size, rotation, text and geo position.
 */
#nullable enable
using System;
using System.Collections.Generic;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Input;
using Avalonia.Media;
using Avalonia.Skia;
using BeltaBex.AvaloniaUtils.Models.IShapeModel.Bases;
using BeltaBex.AvaloniaUtils.Models.IShapeModel.DTO;
using MatrixTransform = Avalonia.Media.MatrixTransform;
using Point = Avalonia.Point;
using Size = Avalonia.Size;

namespace BeltaBex.AvaloniaUtils.Models.IShapeModel.Shapes
{
    public class PointOfViewShape : ControlsBase
    {
        /// <summary>
        /// Wedge with its vertex at the local origin and two arms three sizes long, spread _fov
        /// degrees around Rotation.
        /// </summary>
        private Polyline _fovLines;

        /// <summary>
        /// Shaft running from the local origin one and a half sizes along Rotation; _arrowTip draws
        /// the chevron at its end.
        /// </summary>
        private Polyline _arrowLine;
        private Polyline _arrowTip;
        /// <summary>
        /// Total opening of the wedge in degrees, split evenly either side of Rotation; with 90,
        /// each arm sits 45 degrees off the arrow.
        /// </summary>
        double _fov = 90;
        private TextBlock _label;
        /// <summary>
        /// Length unit for every part: ellipse diameter, wedge and arrow lengths, stroke widths,
        /// label offset and label font size.
        /// </summary>
        private double _size;
        private string _text; // Pentru a tine minte textul
        /// <summary>
        /// Set to DrawingNew on a press and to MovingShape when a click lands on the centre cross.
        /// </summary>
        private InteractionMode _currentInteractionMode;

        private enum InteractionMode
        {
            DrawingNew,
            MovingShape
        }

        /// <summary>
        /// A null id gets a fresh Guid; the default size of 10 is set before InitNewShape, which
        /// sizes the ellipse from it.
        /// </summary>
        public PointOfViewShape(Guid? id = null)
        {
            if (id == null)
                SetId(Guid.NewGuid());
            else
                SetId((Guid)id);
            ViewVisibility = new List<string>();
            _size = 10;
            InitNewShape();
        }

        #region Base Implementation
        /// <summary>
        /// Creates the ellipse, the empty polylines and the label; none of them is placed on a
        /// canvas until OnShapeInit.
        /// </summary>
        private void InitNewShape()
        {
            _currentInteractionMode = InteractionMode.DrawingNew;
            ShapeName = "PointOfView";
            
            Name = "PointOfView";
            IsShapeCenterCrossIsRequired = false;
            this.ZIndex = 1;

            // The ellipse is the shape's own control; most methods below do nothing while
            // CurrentControl is not an Ellipse.
            CurrentControl = new Ellipse
            {
                Width = _size,
                Height = _size,
                Name = Name,
                StrokeDashOffset = 0,
                StrokeThickness = 2,
                ZIndex = this.ZIndex
            };

            ShapeFillColor = Color.FromArgb(255, 0, 0, 0);// culoare 
            _fovLines = new Polyline();
            _arrowLine = new Polyline();
            _arrowTip = new Polyline();
            _label = new TextBlock
            {
                ZIndex = this.ZIndex
            };
        }

        /// <summary>
        /// Needs DrawingCanvas set and the parts from InitNewShape. The label is also added to
        /// AssociatedTextBlocks, and UpdateShape then Redraw give every part its first geometry and
        /// placement.
        /// </summary>
        public override void OnShapeInit()
        {
            _fovLines.Name = "fov";
            _fovLines.ZIndex = ZIndex;   
            _fovLines.Stroke = new SolidColorBrush(Color.FromRgb(0,0,0));
            DrawingCanvas.Children.Add(_fovLines);
            
            
            
            _arrowLine.Name = "arrow";
            _arrowLine.ZIndex = ZIndex;
            _arrowLine.Stroke = new SolidColorBrush(Color.FromRgb(0,0,0));
            DrawingCanvas.Children.Add(_arrowLine);
            
            _arrowTip.Name = "arrow";
            _arrowTip.ZIndex = ZIndex;
            _arrowTip.Stroke = new SolidColorBrush(Color.FromRgb(0,0,0));
            DrawingCanvas.Children.Add(_arrowTip);

            _label.Text = string.Empty;
            DrawingCanvas.Children.Add(_label);
            AssociatedTextBlocks.Add(_label);
            
            UpdateShape();
            Redraw();
        }

        /// <summary>
        /// Removes the wedge, the arrow shaft and the arrow tip from DrawingCanvas.
        /// </summary>
        public override void CleanChildren()
        {
            DrawingCanvas.Children.Remove(_fovLines);
            DrawingCanvas.Children.Remove(_arrowLine);
            DrawingCanvas.Children.Remove(_arrowTip);
        }
        public string GetText()
        {
            return _text;
        }

        /// <summary>
        /// Stores the text and re-applies the label's rotation for its new measured size; Redraw
        /// then re-places the label using that size.
        /// </summary>
        public void SetText(string text)
        {
            _text = text;
            _label.Text = text;

            _label.Measure(Size.Infinity);
            // Wraps Rotation into a small tilt for the text: for Rotation 100, 100 % 45 gives 10,
            // so the label leans 10 degrees; negative angles stay negative, so -50 gives -5.
            var wrappedAngle = Rotation % 45 % 90;


            // 👇 Primul rows a labelului după rotatie
            var rotationMatrix = Matrix.Identity;
            var rotation = Matrix.CreateRotation(wrappedAngle * Math.PI / 180);
            var translation = Matrix.CreateTranslation(-_label.DesiredSize.Width / 2,
                -_label.DesiredSize.Height / 2);

            // Avalonia matrices act on row vectors, so this product rotates first and then shifts
            // the label left and up by half its measured width and height.
            rotationMatrix *= rotation;
            rotationMatrix *= translation;
            _label.RenderTransform = new MatrixTransform(rotationMatrix);

            Redraw();
        }

        /// <summary>
        /// Sets the angle (in degrees) from the base point to the line segment.
        /// This angle represents the direction in which the point of view is looking.
        /// </summary>
        public override void SetRotation(double angle)
        {
            if (CurrentControl is not Ellipse)
                return;
            // Keeps whole degrees only, dropping the fraction toward zero, so 45.9 becomes 45 and
            // -45.9 becomes -45. UpdateShape then rebuilds every part for the new direction.
            Rotation = Math.Truncate(angle);
            UpdateShape();
        }

        protected override void UpdateShape()
        {
            if (CurrentControl is not Ellipse)
                return;
            // Example with _fov 90 and Rotation 0: the arms point at -45 and 45 degrees, and with
            // _size 10 they end at about (21.2, -21.2) and (21.2, 21.2) relative to the wedge
            // vertex.
            var startAngle = (-_fov / 2) + Rotation;
            var endAngle = (_fov / 2) + Rotation;

            var arrowStartPointX = (Math.Cos(startAngle * Math.PI / 180) * _size * 3);
            var arrowStartPointY = (Math.Sin(startAngle * Math.PI / 180) * _size * 3);
            var point1 = new Point(arrowStartPointX, arrowStartPointY);

            var arrowEndPointX = (Math.Cos(endAngle * Math.PI / 180) * _size * 3);
            var arrowEndPointY = (Math.Sin(endAngle * Math.PI / 180) * _size * 3);

            var point2 = new Point(arrowEndPointX, arrowEndPointY);

            // The wedge vertex sits _size / 3 behind Position, against the view direction; for
            // Rotation 0 and _size 10 that is about 3.3 px to its left.
            var cosineValueAngle =
                (Math.Cos(Rotation * Math.PI / 180) * -_size / 3 + Position.X);
            var sineValueAngle =
                (Math.Sin(Rotation * Math.PI / 180) * -_size / 3 + Position.Y);
            var polyPoint = new Point(cosineValueAngle, sineValueAngle);
            // A new list is assigned on each update, which changes the Points property itself and
            // so makes the polyline redraw.
            _fovLines.Points.Clear();
            _fovLines.Points = new List<Point>
            {
                point1,
                new Point(0, 0),
                point2
            };
            _fovLines.StrokeJoin = PenLineJoin.Bevel;
            // Stroke widths scale with _size: 1.25 px for the wedge and 1 px for the arrow at the
            // default size of 10.
            _fovLines.StrokeThickness = _size / 8;

            Canvas.SetLeft(_fovLines, polyPoint.X);
            Canvas.SetTop(_fovLines, polyPoint.Y);

            var fiArrowLineEndPointX = Math.Cos(Rotation * Math.PI / 180) * _size * 1.5;
            var fiArrowLineEndPointY = Math.Sin(Rotation * Math.PI / 180) * _size * 1.5;

            var fiArrowLineStartPoint = new Point(0, 0);
            var fiArrowLineEndPoint = new Point(fiArrowLineEndPointX, fiArrowLineEndPointY);

            // The chevron arms leave the shaft end at 25 degrees either side of Rotation and reach
            // 1.2 sizes from the origin. That is 0.3 sizes short of the 1.5-size shaft, so they
            // fold back toward Position.
            var startArrowAngle = Rotation - 25;
            var fiArrowTipPointX = Math.Cos(startArrowAngle * Math.PI / 180) * _size * 1.2;
            var fiArrowTipPointY = Math.Sin(startArrowAngle * Math.PI / 180) * _size * 1.2;
            var fiArrowTipPoint = new Point(fiArrowTipPointX, fiArrowTipPointY);

            var stopArrowAngle = Rotation + 25;
            var fiArrowTip2PointX = Math.Cos(stopArrowAngle * Math.PI / 180) * _size * 1.2;
            var fiArrowTip2PointY = Math.Sin(stopArrowAngle * Math.PI / 180) * _size * 1.2;
            var fiArrowTip2Point = new Point(fiArrowTip2PointX, fiArrowTip2PointY);

            _arrowLine.Points.Clear();
            _arrowLine.Points = new List<Point>
            {
                fiArrowLineStartPoint, fiArrowLineEndPoint
            };
            _arrowLine.StrokeThickness = _size / 10;

            // Shaft and chevron use Position itself as their local origin, unlike the offset
            // wedge.
            Canvas.SetLeft(_arrowLine, Position.X);
            Canvas.SetTop(_arrowLine, Position.Y);

            _arrowTip.Points.Clear();
            _arrowTip.Points = new List<Point>
            {
                fiArrowTipPoint, fiArrowLineEndPoint, fiArrowTip2Point
            };
            _arrowTip.StrokeJoin = PenLineJoin.Bevel;
            _arrowTip.StrokeThickness = _size / 10;

            Canvas.SetLeft(_arrowTip, Position.X);
            Canvas.SetTop(_arrowTip, Position.Y);

            var wrappedAngle = Rotation % 45 % 90;
            // Measuring with unbounded space makes DesiredSize hold the label's natural size for
            // the offsets below.
            _label.Measure(Size.Infinity);
            // The label sits on the side opposite the view direction, pushed out by _size plus
            // half its measured width along X and half its height along Y. At Rotation 0, with
            // _size 10 and a 40 px wide label, it lands 30 px left of Position.
            var labelPointX = Math.Cos(Rotation * Math.PI / 180) *
                              -(_size + _label.DesiredSize.Width / 2) +
                              Position.X; // Adjust X by half the width of the label
            var labelPointY = Math.Sin(Rotation * Math.PI / 180) *
                              -(_size + _label.DesiredSize.Height / 2) +
                              Position.Y;
            Canvas.SetLeft(_label, labelPointX); // Adjust X by half the width of the label
            Canvas.SetTop(_label, labelPointY);// Adjust Y by half the height of the label

            // 👇 Primul rows a labelului după rotatie
            var rotationMatrix = Matrix.Identity;
            var rotation = Matrix.CreateRotation(wrappedAngle * Math.PI / 180);
            var translation = Matrix.CreateTranslation(-_label.DesiredSize.Width / 2,
                -_label.DesiredSize.Height / 2);

            rotationMatrix *= rotation;
            rotationMatrix *= translation;
            _label.RenderTransform = new MatrixTransform(rotationMatrix);
        }

        #endregion

        /// <summary>
        /// Font size follows the shape size, so the label scales with the marker. UpdateShape
        /// resizes the polylines, while the ellipse's Width and Height change on the next Redraw.
        /// </summary>
        public void SetSize(double size)
        {
            _size = size;
            _label.FontSize = _size;
            UpdateShape();
        }

        public double GetSize()
        {
            return _size;
        }
        /// <summary>
        /// The base call handles the shape's own visibility; the three polylines are separate
        /// canvas children and are toggled here.
        /// </summary>
        public override void SetVisibility(bool isVisible)
        {
            base.SetVisibility(isVisible);
            _fovLines.IsVisible = isVisible;
            _arrowLine.IsVisible = isVisible;
            _arrowTip.IsVisible = isVisible;
        }

        #region Events Handling

        /// <summary>
        ///     Depending on the current drawing mode, selects for drawing which point of the shape we're going to use
        /// </summary>
        /// <param name="currentMousePosition"></param>
        /// <param name="mouseProperties"></param>
        /// <returns></returns>
        public override bool HandlePointerPressed(Point currentMousePosition, PointerPointProperties mouseProperties)
        {
            if (CurrentControl is not Ellipse)
                return false;
            // A press drops the marker at the pointer and puts the wedge at Position itself;
            // HandlePointerMoved later moves the wedge to its offset vertex through UpdateShape.
            SetPosition(currentMousePosition);

            Canvas.SetLeft(_fovLines, Position.X);
            Canvas.SetTop(_fovLines, Position.Y);

            _currentInteractionMode = InteractionMode.DrawingNew;
            return true;
        }

        /// <summary>
        ///     Handles mouse move events on canvas. By default we only need to update the point position.
        /// </summary>
        /// <param name="currentMousePosition"></param>
        public override void HandlePointerMoved(Point currentMousePosition)
        {
            if (CurrentControl is not Ellipse)
                return;
            // Each move re-centres the marker on the pointer and rebuilds every part around it.
            SetPosition(currentMousePosition);
            UpdateShape();
        }

        /// <summary>
        ///     Checks to see if we can move entire shape or current shape point while in shape select mode
        /// </summary>
        /// <param name="currentMousePosition"></param>
        /// <param name="closestPoint"></param>
        /// <param name="movingEntireShape"></param>
        /// <param name="resizingShape"></param>
        /// <returns></returns>
        public override bool IsSelectedPointInShape(Point currentMousePosition, out Point closestPoint, out bool movingEntireShape,
            out bool resizingShape)
        {
            closestPoint = new Point();

            movingEntireShape = false;
            resizingShape = false;
            // Only the centre cross selects this shape, and then always to move it whole, never to
            // resize it; closestPoint reports the cross centre.
            if (IsClickNearCrossCenter(currentMousePosition, out var shapeCenterPoint))
            {
                _currentInteractionMode = InteractionMode.MovingShape;
                CanvasControl?.SetCursor(StandardCursorType.SizeAll);


                closestPoint = shapeCenterPoint;
                movingEntireShape = true;
                resizingShape = false;

                return true;
            }
            return false;
        }

        #endregion

        #region  Methods 

        /// <summary>
        /// Converts the PointOfViewShape to a ShapeDto object.
        /// </summary>
        /// <returns>A ShapeDto object representing the PointOfViewShape.</returns>
        public override ShapeDto ConvertToDTO()
        {
            // A control other than an Ellipse yields null instead of a DTO.
            if (CurrentControl is not Ellipse)
                return null;
            return new ShapeDto
            {
                ShapeName = this.ShapeName,
                Name = this.Name,
                ViewVisibility = this.ViewVisibility,
                StrokeThickness = 0,
                ShapeFillColor = ShapeFillColor,
                GeoPosition = this.GeoPosition,
                Rotation = Rotation,
                Size = _size,
                Text = this.GetText()
            };
        }

        public override List<Point> GetListOfShapePoints()
        {
            // Builds the four corners of an area around the ellipse in local coordinates, then
            // rotates and places them through the matrix made from Position and Rotation with unit
            // scales.
            if (CurrentControl == null)
                return new List<Point>();
            CurrentControl.Measure(Size.Infinity);

            var matrix = CreateTransformationMatrix(Position.ToSKPoint(), Rotation, 1, 1);
            List<Point> points = new List<Point>();

            // With _size 10, X runs from -5 to 20 and Y from -20 to 20, so the area reaches
            // further along the view direction than behind it. Corners come in the order top-left,
            // top-right, bottom-left, bottom-right.
            points.Add(new Point(-CurrentControl.DesiredSize.Width / 2, -CurrentControl.DesiredSize.Height * 2));
            points.Add(new Point(CurrentControl.DesiredSize.Width * 2, -CurrentControl.DesiredSize.Height * 2));
            points.Add(new Point(-CurrentControl.DesiredSize.Width / 2, CurrentControl.DesiredSize.Height * 2));
            points.Add(new Point(CurrentControl.DesiredSize.Width * 2, CurrentControl.DesiredSize.Height * 2));
            return points.Select(p => matrix.MapPoint(p.ToSKPoint()))
                .Select(p => new Point(p.X, p.Y)).ToList();
        }

        protected override Point GetShapeCenterPoint() => Position;

        public override void Redraw()
        {
            if (CurrentControl == null)
                return;

            // UpdateShape runs with the Position held before the geo conversion below, which is
            // why the parts are placed again afterwards.
            UpdateShape();

            var matrix = Matrix.Identity;
            // Shifting back by half of _size puts the centre of the ellipse, which is _size wide,
            // on its canvas anchor instead of its top-left corner.
            var translationMatrix = Matrix.CreateTranslation(-_size / 2, -_size / 2);

            matrix *= translationMatrix;

            CurrentControl.RenderTransform = new MatrixTransform(matrix);

            // A set GeoPosition wins over the stored canvas Position, which is recomputed from it
            // on every Redraw.
            if (GeoPosition != null)
            {
                Position = ConvertGeoMeterToCanvasPointXy(GeoPosition);
                SetPosition(Position);
            }

            CurrentControl.Width = _size;
            CurrentControl.Height = _size;

            // Same placements as in UpdateShape, repeated with the possibly updated Position.
            var cosineValueAngle =
                (Math.Cos(Rotation * Math.PI / 180) * -_size / 3 + Position.X);
            var sineValueAngle =
                (Math.Sin(Rotation * Math.PI / 180) * -_size / 3 + Position.Y);

            var polyPoint = new Point(cosineValueAngle, sineValueAngle);
            Canvas.SetLeft(_fovLines, polyPoint.X);
            Canvas.SetTop(_fovLines, polyPoint.Y);

            Canvas.SetLeft(_arrowLine, Position.X);
            Canvas.SetTop(_arrowLine, Position.Y);
            Canvas.SetLeft(_arrowTip, Position.X);
            Canvas.SetTop(_arrowTip, Position.Y);

            _label.Measure(Size.Infinity);

            _label.Arrange(new Rect(new Size(_label.DesiredSize.Width, _label.DesiredSize.Height)));

            _label.Text = this.GetText();
            // The label offset matches UpdateShape: opposite the view direction, _size plus half
            // the label's measured extent away from Position.
            var labelPointX = Math.Cos(Rotation * Math.PI / 180) *
                              -(_size + _label.DesiredSize.Width / 2) +
                              Position.X;
            var labelPointY = Math.Sin(Rotation * Math.PI / 180) *
                              -(_size + _label.DesiredSize.Height / 2) +
                              Position.Y;

            Canvas.SetLeft(_label, labelPointX);
            Canvas.SetTop(_label, labelPointY);
        }

        #endregion
    }
}
