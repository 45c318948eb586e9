/*
 * Shows an image inside a bordered square and pins it to the top-right corner of the drawing
 * canvas. The constructor builds the Border and its stretched Image child once. SetSize only
 * stores a side length, which takes effect at the next Redraw, where the square is resized and
 * placed. Hit testing treats that square as one block that moves as a whole, and ConvertToDTO
 * saves its position, fill colour and size.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Platform;
using Avalonia.Skia;
using BeltaBex.AvaloniaUtils.Models.IShapeModel.Bases;
using BeltaBex.AvaloniaUtils.Models.IShapeModel.DTO;
using System.Collections.Generic;
using Avalonia.Input;
using SkiaSharp;

namespace BeltaBex.AvaloniaUtils.Models.IShapeModel.Shapes
{
    public class RoseDesVentsShape : ControlsBase
    {
        /// <summary>
        /// Side length of the square in canvas units; it stays zero until SetSize is called, so a
        /// Redraw before that gives the border zero width and height.
        /// </summary>
        private double _size;

        public RoseDesVentsShape(Guid? id = null)
        {
            // Initialization logic for RoseDesVents shape
            if (!id.HasValue)
            {
                SetId(Guid.NewGuid());
            }
            else
            {
                SetId(id.Value);
            }

            ViewVisibility = [];
            InitNewShape();
        }

        private void InitNewShape()
        {
            var bitmap = new Bitmap(AssetLoader.Open(new Uri($"avares://CylaRix/Assets/Img/Shapes/RoseDesVents.png")));
            Name = "RoseDesVents";
            ShapeName = "RoseDesVents";
            ZIndex = 1;

            // The border starts at 1×1 and gets its real size only in Redraw; its background is
            // white at alpha 170 of 255 behind the image. Pointer hit testing is off for it, so
            // selection is worked out geometrically in IsSelectedPointInShape.
            var border = new Border
            {
                Name = Name,
                IsHitTestVisible = false,
                Width = 1,
                Height = 1,
                BorderBrush = new SolidColorBrush(
                    Color.FromArgb(255, 0, 0, 0), 1),
                BorderThickness = new Thickness(1),
                Background = new SolidColorBrush(
                    Color.FromArgb(170, 255, 255, 255), 1),
                ZIndex = ZIndex
            };

            CurrentControl = border;

            var image = new Image
            {
                Source = bitmap,  // Chargement de votre image
                Stretch = Stretch.Fill,  // Pour adapter l'image aux dimensions de la Border
                ZIndex = ZIndex  // Assurez-vous que l'image est visible au-dessus d'autres éléments si nécessaire
            };

            border.Child = image;
        }

        public void SetSize(double size)
        {
            _size = size;
        }

        public override void Redraw()
        {
            // Assumes CurrentControl is still the Border built in InitNewShape; the cast throws
            // otherwise.
            var border = (Border)CurrentControl;
            border.Width = _size;
            border.Height = _size;
            // Keeps the square 10 units from the top and right edges: on a canvas 800 wide with a
            // size of 100, the left edge lands at 800 - 10 - 100 = 690 and the top at 10.
            SetPosition(new Point(
                DrawingCanvas.Bounds.Width - 10 - _size, 
                10));
        }
        
        public double GetSize()
        {
            return _size;
        }

        public override bool IsSelectedPointInShape(
            Point currentMousePosition,
            out Point closestPoint,
            out bool movingEntireShape, 
            out bool resizingShape)
        {
            closestPoint = new Point(0, 0);
            resizingShape = false;
            movingEntireShape = false;

            // The hit box runs from Position to Position + _size on both axes, which matches the
            // square that Redraw sized and placed.
            var squareRect = new SKRect(
                (float)Position.X,
                (float)Position.Y,
                (float)(Position.X + _size),
                (float)(Position.Y + _size)
            );

            if (!squareRect.Contains(currentMousePosition.ToSKPoint()))
            {
                return false;
            }

            // Any hit inside counts as a whole-shape move; closestPoint stays (0,0) and resizing
            // is never reported.
            movingEntireShape = true;
            return true;
        }

        public override List<Point> GetListOfShapePoints()
        {
            return [];
        }

        /// <summary>
        /// Saves position, fill colour and size but no points, because this shape has none.
        /// </summary>
        public override ShapeDto? ConvertToDTO()
        {
            if (CurrentControl == null)
            {
                return null;
            }

            var shapeDto = new ShapeDto
            {
                ShapeName = ShapeName,
                Name = Name,
                ViewVisibility = ViewVisibility,

                ShapeFillColor = ShapeFillColor,
                Position = Position,
                Size = _size,
            };

            return shapeDto;
        }
    }
}
