/*
 * Renders saved shapes to an image file without showing a window, using a white canvas of 548×594
 * placed inside a Viewbox. Callers set a project manager, a geo scale, an output size, the shape
 * DTOs and an optional background image, then call TakeSnapShot. TakeSnapShot lays out the Viewbox
 * and turns each DTO into a shape through ConvertFromDto. It attaches and redraws each shape on
 * the canvas, then renders the Viewbox into a 96-DPI bitmap written to disk. The DTOs are
 * converted only when TakeSnapShot runs, so every setter takes effect if it is called before the
 * snapshot.
 */
using BeltaBex.AvaloniaUtils.Models.IShapeModel.DTO;
using BeltaBex.AvaloniaUtils.Models.IShapeModel.Interface;
using BeltaBex.AvaloniaUtils.Models.IShapeModel.Shapes; 
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.Generic;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using System.IO;
using BeltaBex.Services.ProjectManager;

namespace BeltaBex.Helpers
{
    public sealed class CanvasToImageRenderer
    {
        private const double ScaleFactor = 1.0;
        /// <summary>
        /// Passed to each converted shape through SetMagnetTreshold.
        /// </summary>
        private const int MagnetThreshold = 0;

        /// <summary>
        /// Holds the background image and the attached shapes; it keeps its 548×594 design size
        /// whatever output size is chosen.
        /// </summary>
        private readonly Canvas _canvasControl;
        /// <summary>
        /// The Viewbox is the element that is measured and rendered, so its size sets the pixel
        /// size of the saved image.
        /// </summary>
        private readonly Viewbox _containerControl;
        private IProjectManager? _projectManager;
        /// <summary>
        /// Copied into each shape's GeoScaleFactor during conversion inside TakeSnapShot.
        /// </summary>
        private int _geoScaleFactor = 500;
        private Size _canvasSize = new Size(0, 0);
        private List<ShapeDto> _shapesDTO = new List<ShapeDto>();

        public CanvasToImageRenderer()
        {
            _containerControl = new();
            _canvasControl = new()
            {
                Background = new SolidColorBrush(Colors.White, 1),
                Width = 548,
                Height = 594
            };
            _containerControl.Child = _canvasControl;
            // The output size starts equal to the canvas size; SetCanvasSize(1096, 1188) would
            // make the Viewbox scale the 548×594 canvas by two.
            SetCanvasSize(548, 594);
        }

        public void SetProjectManager(IProjectManager projectManager)
        {
            _projectManager = projectManager;
        }

        public void SetGeoScale(int geoScale)
        {
            _geoScaleFactor = geoScale;
        }

        public void SetCanvasSize(double width, double height)
        {
            _containerControl.Width = width;
            _containerControl.Height = height;
            _canvasSize = new Size(width, height);
        }

        public void SetShapelist(IEnumerable<ShapeDto> shapeList)
        {
            // Replaces any earlier list with a materialized copy, so later changes to the caller's
            // sequence are not drawn.
            _shapesDTO = shapeList.ToList();
        }

        /// <summary>
        /// Returns null only for a null DTO, and TakeSnapShot filters that out; an unknown
        /// ShapeName throws NotSupportedException, which stops the snapshot before any file is
        /// written.
        /// </summary>
        private IShapes? ConvertFromDto(ShapeDto dto)
        {
            if (dto is null) return null;

            IShapes shape = dto.ShapeName switch
            {
                "Line" => CreateLineShape(dto),
                "ZoneCouverture" => CreateZoneShape(),
                "Rectangle" => new RectangleShape(dto.Id),
                "Circle" => new CircleShape(dto.Id),
                "TextBlock" => new TextBlockShape(dto.Id),
                "Surface" => new PolygonShape(),
                "Polyline" => new PolyLineShape(),
                "TerrainLimits" => new TerrainLimitsShape(dto.Id),
                "PointOfView" => CreatePointOfViewShape(dto),
                "RoseDesVents" => CreateRoseDesVentsShape(dto),
                "Pool" => CreatePoolShape(dto),
                _ => throw new NotSupportedException($"Shape type {dto.Name} is not supported")
            };

            shape.SetMagnetTreshold(MagnetThreshold);
            // Shapes receive a project manager only when SetProjectManager was called first.
            if (_projectManager != null) shape.SetProjectManager(_projectManager);

            // Common properties
            shape.ShapeName = dto.ShapeName;
            shape.Name = dto.Name;
            shape.ViewVisibility = dto.ViewVisibility;
            shape.StrokeThicknessName = dto.StrokeThicknessName;
            shape.StrokeThickness = dto.StrokeThickness;
            shape.Rotation = dto.Rotation;
            shape.IsFillColorIsVisible = dto.IsFillColorIsVisible;
            shape.IsShapeMeasurementIsVisible = dto.IsShapeMeasurementIsVisible;
            shape.IsShapeRotationIsVisible = dto.IsShapeRotationIsVisible;
            shape.IsShapeStrokeDashArrayIsVisible = dto.IsShapeStrokeDashArrayIsVisible;
            shape.IsShapeStrokeThicknessIsVisible = dto.IsShapeStrokeThicknessIsVisible;
            shape.IsShapeTextIsVisible = dto.IsShapeTextIsVisible;
            shape.StrokeDashArray = dto.StrokeDashArray;
            shape.ShapeStrokeColor = dto.ShapeStrokeColor;
            shape.ShapeFillColor = dto.ShapeFillColor;
            // Uses the value held at snapshot time, not the value held when SetShapelist was
            // called.
            shape.GeoScaleFactor = _geoScaleFactor;

            // Geometry properties
            // Shapes saved without a diameter (rectangles, polygons, lines) keep their own size: a
            // zero width would leave them out of the snapshot.
            if (dto.Diameter > 0) shape.Diameter = dto.Diameter;
            shape.Position = dto.Position;
            shape.GeoPosition = dto.GeoPosition;
            shape.FontSize = dto.FontSize;
            shape.Text = dto.Text;

            // Add geo points
            shape.AddGeoPoint(dto.Points);

            return shape;
        }

        private LineShape CreateLineShape(ShapeDto dto)
        {
            return new LineShape(dto.Id)
            {
                IsAutoInfoTextOn = dto.IsAutoInfoTextOn,
                InfoText = dto.InfoText ?? string.Empty
            };
        }

        private ZoneShape CreateZoneShape()
        {
            var shape = new ZoneShape();
            // The drawable element is built once here, and TakeSnapShot asks for it again before
            // attaching the shape.
            shape.GetDrawableElement();
            return shape;
        }

        private PoolShape CreatePoolShape(ShapeDto dto)
        {
            PoolShape poolShape = new PoolShape();
            poolShape.SetScale(dto.Scale);
            return poolShape;
        }

        private PointOfViewShape CreatePointOfViewShape(ShapeDto dto)
        {
            var shape = new PointOfViewShape(dto.Id);
            shape.SetSize(dto.Size);
            // A null text leaves the shape's own default text in place.
            if (dto.Text != null)
                shape.SetText(dto.Text);
            return shape;
        }

        private RoseDesVentsShape CreateRoseDesVentsShape(ShapeDto dto)
        {
            var shape = new RoseDesVentsShape();
            shape.SetSize(dto.Size);
            return shape;
        }

        /// <summary>
        /// A missing file is ignored without error; the image goes in at index 0 so that shapes
        /// attached later draw above it, and Uniform keeps the picture's aspect ratio inside the
        /// 548×594 box.
        /// </summary>
        public void SetBackgroundImage(string imageFilepath)
        {
            if (!File.Exists(imageFilepath)) return;

            var image = new Image
            {
                Source = ImageHelper.MagickImageToAvaloniaBitmap(imageFilepath),
                Stretch = Stretch.Uniform,
                HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Center,
                VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center,
            };

            _canvasControl.Children.Insert(0, image);
            image.Width = 548;
            image.Height = 594;
        }

        /// <summary>
        /// Unlike the file overload, Fill stretches the bitmap to exactly 548×594, ignoring its
        /// aspect ratio.
        /// </summary>
        public void SetBackgroundImage(WriteableBitmap bitmap)
        {
            if (bitmap is null) return;

            var image = new Image
            {
                Source = bitmap,
                Stretch = Stretch.Fill,
                HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Center,
                VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center,
            };

            _canvasControl.Children.Insert(0, image);
            image.Width = 548;
            image.Height = 594;
        }

        public async Task TakeSnapShot(string filePath)
        {
            // Measuring and arranging first fills DesiredSize, which later sets the pixel size of
            // the bitmap; with the default size it is 548×594.
            _containerControl.Measure(Size.Infinity);
            _containerControl.Arrange(new Rect(
                new Size(_containerControl.DesiredSize.Width, _containerControl.DesiredSize.Height)
            ));

            // Set shapes from DTOs
            var shapes = _shapesDTO.Select(ConvertFromDto).OfType<IShapes>();

            foreach (var shape in shapes)
            {
                shape.GetDrawableElement();
                shape.AttachToCanvas(_canvasControl);

                // Pool shapes are redrawn asynchronously and awaited, so each pool is fully drawn
                // before the next shape is handled.
                if (shape is not PoolShape)
                    shape.Redraw();

                if (shape is PoolShape)
                    await (shape as PoolShape)!.RedrawAsync();

                if (shape is LineShape)
                {
                    shape.Redraw();
                    shape.Redraw();
                    shape.Redraw();
                    shape.Redraw();
                    shape.Redraw();
                }
                
                // Zone shapes are shown with their center cross in the image.
                if (shape is ZoneShape)
                {
                    (shape as ZoneShape)!.ShowCenterCross(true);
                }

            }

            // Final layout update
            _canvasControl.Arrange(new Rect(new Size(548, 594)));

            // Non-integer sizes are rounded, so 600.4 gives 600 pixels; at 96 DPI one layout unit
            // equals one pixel.
            using var renderTargetBitmap = new RenderTargetBitmap(
                new PixelSize(
                    (int)Math.Round(_containerControl.DesiredSize.Width),
                    (int)Math.Round(_containerControl.DesiredSize.Height)
                ),
                new Vector(96, 96)
            );

            renderTargetBitmap.Render(_containerControl);
            // FileMode.Create overwrites any file that already exists at that path.
            using var stream = new FileStream(filePath, FileMode.Create);
            renderTargetBitmap.Save(stream);
        }

    }
}
