/*
 * Wraps an Avalonia TextBlock as a canvas shape that is positioned by its centre and rotated about
 * it. The constructor builds the control with default text and styling. Each size change or Redraw
 * rebuilds the render transform from Rotation and the desired size, and Redraw then places the
 * shape at Position or at a converted geographic position. A pointer press measures the control,
 * records the cursor offset and adds it to the canvas. Hit testing and the corner list both map
 * through the matrix from CreateTransformationMatrix, and ConvertToDTO snapshots the state into a
 * ShapeDto.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Skia;
using BeltaBex.AvaloniaUtils.Models.IShapeModel.Bases;
using BeltaBex.AvaloniaUtils.Models.IShapeModel.DTO;
using CylaRix.Localization;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BeltaBex.AvaloniaUtils.Models.IShapeModel.Shapes
{
    public class TextBlockShape : ControlsBase
    {
        public override double FontSize
        {
            get => (CurrentControl as TextBlock).FontSize;
            // Sizes below 8 are raised to 8, so setting 5 stores 8; both accessors assume
            // CurrentControl is the TextBlock made in InitNewShape.
            set => (CurrentControl as TextBlock).FontSize = Math.Max(value, 8);
        }

        public TextBlockShape(Guid? id = null)
        {
            // A supplied id is kept as the shape's identity; without one a fresh Guid is
            // generated.
            if (id == null)
                this.SetId(Guid.NewGuid());
            else
                this.SetId((Guid)id);
            // ConvertToDTO calls Contains on this list, so it must exist before any conversion.
            ViewVisibility = new List<string>();
            InitNewShape();
        }

        private void InitNewShape()
        {
            ShapeName = "TextBlock";
            Name = "TextBlock";
            ZIndex = 4;
            // New shapes start in DrawingNew mode; IsSelectedPointInShape later switches to
            // MovingShape.
            CurrentInteractionMode = InteractionMode.DrawingNew;
            var newTextBlock = new TextBlock();
            newTextBlock.Name = Name;
            newTextBlock.Text = "NewTextBlock";
            newTextBlock.Foreground = Brushes.Black;
            newTextBlock.Background = new SolidColorBrush(Color.FromArgb(255, 255, 255, 255), 1);
            newTextBlock.TextWrapping = TextWrapping.NoWrap;
            newTextBlock.TextAlignment = TextAlignment.Center;
            newTextBlock.VerticalAlignment = VerticalAlignment.Center;
            newTextBlock.HorizontalAlignment = HorizontalAlignment.Center;
            newTextBlock.Padding = new Thickness(0);
            newTextBlock.Margin = new Thickness(0);
            newTextBlock.FontSize = 14;
            newTextBlock.ZIndex = ZIndex;
            CurrentControl = newTextBlock;
            // The handler rebuilds the centring transform whenever the text's size changes, so the
            // centre stays on the canvas point.
            CurrentControl.SizeChanged += CurrentControl_SizeChanged;
        }

        private void CurrentControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            Matrix transformMatrix = Matrix.Identity;
            // Rotation is applied first, then a shift by half the desired size that puts the
            // text's centre on its canvas point; for a 100 by 20 text that shift is (-50, -10).
            var matrixCenter = Matrix.CreateTranslation(new Vector(-CurrentControl.DesiredSize.Width / 2, -CurrentControl.DesiredSize.Height / 2));
            var matrixWithRotation = Matrix.CreateRotation(Rotation * Math.PI / 180);
            transformMatrix *= matrixWithRotation;
            transformMatrix *= matrixCenter;

            CurrentControl.RenderTransform = new MatrixTransform(transformMatrix);
        }

        public override void Redraw()
        {
            Matrix transformMatrix = Matrix.Identity;
            var matrixCenter = Matrix.CreateTranslation(new Vector(-CurrentControl.DesiredSize.Width / 2, -CurrentControl.DesiredSize.Height / 2));
            var matrixWithRotation = Matrix.CreateRotation(Rotation * Math.PI / 180);
            transformMatrix *= matrixWithRotation;
            transformMatrix *= matrixCenter;

            CurrentControl.RenderTransform = new MatrixTransform(transformMatrix);

            Point startPoint = Position;

            // Shapes with a geographic position are placed from it, except those whose name
            // contains footer in any letter case, which keep their canvas Position.
            if (this.GeoPosition != null && !this.Name.ToLower().Contains("footer"))
                startPoint = this.ConvertGeoMeterToCanvasPointXy(this.GeoPosition);
            this.SetPosition(startPoint);
        }

        public override ShapeDto ConvertToDTO()
        {
            var textBlock = CurrentControl as TextBlock;

            var shapeDto = new ShapeDto();
            shapeDto.ShapeName = ShapeName;
            shapeDto.Name = Name;
            shapeDto.ViewVisibility = ViewVisibility;
            shapeDto.GeoPosition = null;
            shapeDto.Position = this.Position;
            // GeoPosition is saved only for shapes visible in the DP2 view and not named as
            // footers; every other shape is saved with a null GeoPosition.
            if (ViewVisibility.Contains("DP2") && !Name.ToLower().Contains("footer"))
                shapeDto.GeoPosition = this.GeoPosition;
            shapeDto.Rotation = this.Rotation;
            shapeDto.FontSize = textBlock.FontSize;
            shapeDto.Text = this.Text;
            shapeDto.ShapeFillColor = this.ShapeFillColor;
            return shapeDto;
        }

        public override List<Point> GetListOfShapePoints()
        {
            if (CurrentControl == null)
                return [];
            GetPosition();

            // Corners are built around the origin from the laid-out Bounds, in the order top-left,
            // bottom-left, bottom-right, top-right; a 100 by 20 text gives (-50,-10), (-50,10),
            // (50,10), (50,-10) before they are mapped through the matrix built from Position and
            // Rotation.
            SKPoint dimensionsFrame = new SKPoint((float)-CurrentControl.Bounds.Width / 2,
                (float)-CurrentControl.Bounds.Height / 2);
            SKPoint dimensionsFrame2 = new SKPoint((float)-CurrentControl.Bounds.Width / 2,
                (float)CurrentControl.Bounds.Height / 2);
            SKPoint dimensionsFrame3 = new SKPoint((float)CurrentControl.Bounds.Width / 2,
                (float)CurrentControl.Bounds.Height / 2);
            SKPoint dimensionsFrame4 = new SKPoint((float)CurrentControl.Bounds.Width / 2,
                (float)-CurrentControl.Bounds.Height / 2);
            var transformMatrix = CreateTransformationMatrix(Position.ToSKPoint(), Rotation);
            return new SKPoint[] { dimensionsFrame, dimensionsFrame2, dimensionsFrame3, dimensionsFrame4 }.Select(p =>
            transformMatrix.MapPoint(p)).Select(p =>
            new Point(p.X, p.Y)).ToList();
        }

        public override bool HandlePointerPressed(Point currentMousePosition, PointerPointProperties mouseProperties)
        {
            if (CurrentControl == null)
                return false;
            // Measuring with unlimited space fills DesiredSize, which the centring transform in
            // Redraw and the size handler rely on.
            CurrentControl.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));

            // The offset is taken from the old Position before the shape jumps to the cursor.
            InitialOffsetFromCursor = new Point(currentMousePosition.X - (Position.X),
                                                currentMousePosition.Y - (Position.Y));
            SetPosition(currentMousePosition);

            // The check keeps repeated presses from adding the same control to the canvas twice.
            if (!this.DrawingCanvas.Children.Contains(CurrentControl))
                this.DrawingCanvas.Children.Add(CurrentControl);
            return true;
        }

        public override bool IsSelectedPointInShape(Point currentMousePosition, out Point closestPoint, out bool movingEntireShape, out bool resizingShape)
        {
            closestPoint = new Point();
            movingEntireShape = false;
            resizingShape = false;
            // The mode switches to MovingShape even when the control is null or the point misses.
            CurrentInteractionMode = InteractionMode.MovingShape;

            if (CurrentControl == null)
                return false;
            CanvasControl?.SetCursor(StandardCursorType.SizeAll);
            var currentX = Canvas.GetLeft(CurrentControl);
            var currentY = Canvas.GetTop(CurrentControl);
            // Unlike HandlePointerPressed, this offset is measured from the control's canvas left
            // and top values.
            InitialOffsetFromCursor = new Point(currentMousePosition.X - (currentX),
                                                currentMousePosition.Y - (currentY));

            SKRect dimensionsFrame = new SKRect((float)-CurrentControl.Bounds.Width / 2, (float)-CurrentControl.Bounds.Height / 2, (float)CurrentControl.Bounds.Width / 2, (float)CurrentControl.Bounds.Height / 2);
            var transformMatrix = CreateTransformationMatrix(Position.ToSKPoint(), Rotation);
            // The inverse matrix brings the cursor into the unrotated, centred frame of the
            // rectangle, so one axis-aligned Contains test covers any rotation; for a 100 by 20
            // text, local (30, 5) hits and (60, 0) misses.
            var inverseMatrix = transformMatrix.Invert();
            var targetPoint = inverseMatrix.MapPoint(currentMousePosition.ToSKPoint());
            if (dimensionsFrame.Contains(targetPoint))
            {
                closestPoint = currentMousePosition;
                // Only whole-shape moves are reported; resizingShape stays false and the closest
                // point is the cursor itself.
                movingEntireShape = true;
                return true;
            }
            else
                return false;
        }
    }
}
