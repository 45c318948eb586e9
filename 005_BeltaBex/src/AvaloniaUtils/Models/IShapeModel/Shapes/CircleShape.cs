/*
 * Draws a circle of a set diameter whose centre is kept as a geographic position and converted to
 * canvas coordinates on every redraw. The constructor builds an Ellipse and shifts it by half its
 * diameter, so the canvas Left/Top it is given marks the circle's centre rather than its corner. A
 * pointer press, and each later pointer move, clamps the cursor to the canvas, converts it to a
 * geographic position and redraws the ellipse there. Selection only reports a hit near the centre
 * cross, and such a hit is always treated as a move of the whole shape. Export keeps the centre,
 * diameter and colours, not a list of outline points.
 */
using BeltaBex.AvaloniaUtils.Models.IShapeModel.DTO;

namespace BeltaBex.AvaloniaUtils.Models.IShapeModel.Shapes;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Media;
using System;
using System.Collections.Generic;
using System.Linq;
using Avalonia.Input;
using BeltaBex.AvaloniaUtils.Models.IShapeModel.Bases;
using Path = Avalonia.Controls.Shapes.Path;

/// <summary>
/// Defines the <see cref="CircleShape" />
/// </summary>
public class CircleShape : ControlsBase
{
    #region Public properties

    /// <summary>
    /// Defines the _diameter
    /// </summary>
    private double _diameter = 30;

    /// <summary>
    /// Gets or sets the Diameter
    /// </summary>
    public override double Diameter
    {
        get => _diameter;
        // The setter only stores the value; the ellipse's size and its centring offset catch up at
        // the next Redraw.
        set => _diameter = value;
    }
    #endregion

    #region Private const and fields


    private double _strokeThickness;
    /// <summary>
    /// An alpha of 125 out of 255 makes the default fill about half transparent, so whatever lies
    /// beneath the circle stays visible.
    /// </summary>
    private Avalonia.Media.Color _backgroundColor = Color.FromArgb(125, 0, 255, 0);
    private Avalonia.Media.Color _strokeColor = Color.FromArgb(255, 0, 0, 0);
    private InteractionMode _currentInteractionMode;


    #endregion

    #region CTor

    /// <summary>
    /// Defines the <see cref="InteractionMode" />
    /// </summary>
    private enum InteractionMode
    {
        DrawingNew,
        MovingShape
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="CircleShape"/> class.
    /// </summary>
    public CircleShape(Guid? id = null)
    {
        // A missing id gets a fresh Guid; a supplied id is kept, so a shape rebuilt from stored
        // data can keep its identity.
        if (id == null)
        {
            SetId(Guid.NewGuid());
        }
        else
        {
            SetId(id.Value);
        }

        // The list must exist before InitNewShape, which adds an entry to it.
        ViewVisibility = new List<string>();
        InitNewShape();
    }
    private void InitNewShape()
    {
        //default values
        CurrentControl = new Ellipse
        {
            Width = _diameter,
            Height = _diameter,
            Name = "Circle",
            ZIndex = 1,
        };

        ((Ellipse)CurrentControl).StrokeThickness = _strokeThickness;
        ((Ellipse)CurrentControl).Stroke = new SolidColorBrush(_strokeColor, 1);
        ((Ellipse)CurrentControl).Fill = new SolidColorBrush(_backgroundColor, 1);



        var matrix = Matrix.Identity;
        // Shifting by minus half the diameter centres the ellipse on its canvas anchor; with the
        // default diameter of 30, an anchor at (100,100) draws the ellipse from (85,85) to
        // (115,115).
        var translate = Matrix.CreateTranslation(-_diameter / 2, -_diameter / 2);
        matrix *= translate;
        CurrentControl.RenderTransform = new MatrixTransform(matrix);
        IsShapeRotationIsVisible = false;
        IsShapeTextIsVisible = false;
        Name = CurrentControl.Name;
        ShapeName = "Circle";
        ViewVisibility.Add("DP2");
    }
    #endregion

    #region Public and private methods

    /// <summary>
    /// Gets or sets the Background
    /// </summary>

    public override Avalonia.Media.Color ShapeFillColor
    {
        // The colour is read back from the fill brush, so this works only while the fill is a
        // SolidColorBrush, as the constructor and the setter below create it.
        get => ((CurrentControl as Ellipse)?.Fill as SolidColorBrush).Color;
        set => ((CurrentControl as Ellipse)).Fill = new SolidColorBrush(value, 1);
    }

    /// <summary>
    /// The ConvertToDTO
    /// </summary>
    /// <returns>The <see cref="ShapeDto"/></returns>
    public override ShapeDto? ConvertToDTO()
    {
        // The position is exported as the geographic centre plus the diameter, so restoring the
        // shape needs only these two values to rebuild it.
        var shape = new ShapeDto
        {
            ShapeName = ShapeName,
            Name = Name,
            ViewVisibility = ViewVisibility,
            GeoPosition = GeoPosition,
            StrokeThickness = StrokeThickness,
            ShapeStrokeColor = ShapeStrokeColor,
            ShapeFillColor = ShapeFillColor,
            Diameter = Diameter,
        };
        return shape;
    }

    /// <summary>
    /// The Redraw
    /// </summary>
    public override void Redraw()
    {
        if (CurrentControl == null)
        {
            return;
        }

        // The centring offset is rebuilt from the current Diameter, so a diameter change made
        // since the last redraw also moves the anchor back to the centre.
        var matrix = Matrix.Identity;
        var translate = Matrix.CreateTranslation(-Diameter / 2, -Diameter / 2);
        matrix *= translate;
        CurrentControl.RenderTransform = new MatrixTransform(matrix);
        // Without a geographic position the control keeps its previous canvas location; only its
        // offset and size are refreshed.
        if (GeoPosition != null)
        {
            var meterPositionToScreenXy = ConvertGeoMeterToCanvasPointXy(GeoPosition, null);
            Canvas.SetLeft(CurrentControl, meterPositionToScreenXy.X);
            Canvas.SetTop(CurrentControl, meterPositionToScreenXy.Y);
            Position = new Point(meterPositionToScreenXy.X, meterPositionToScreenXy.Y);
        }

        CurrentControl.Width = Diameter;
        CurrentControl.Height = Diameter;
    }

    /// <summary>
    /// The GetCursorGeoPosition
    /// </summary>
    /// <param name="currentMousePosition">The currentMousePosition<see cref="Point"/></param>
    /// <returns>The <see cref="Dictionary{string, double}"/></returns>
    private Dictionary<string, double>? GetCursorGeoPosition(Point currentMousePosition)
    {
        if (DrawingCanvas == null)
        {
            return null;
        }
        // Clamping keeps the centre on the canvas: on an 800-wide canvas an X of -5 becomes 0 and
        // an X of 900 becomes 800.
        var cursorPositionXCanvas = Math.Max(0, Math.Min(currentMousePosition.X, DrawingCanvas.Bounds.Width));
        var cursorPositionYCanvas = Math.Max(0, Math.Min(currentMousePosition.Y, DrawingCanvas.Bounds.Height));
        return ConvertPointToGeoDegrees(new Point(cursorPositionXCanvas, cursorPositionYCanvas), null);
    }

    ///<inheritdoc/>
    public override bool HandlePointerPressed(Point currentMousePosition, PointerPointProperties mouseProperties)
    {
        if (CurrentControl is not Ellipse)
            return false;
        // When there is no drawing canvas the position becomes null, and Redraw then leaves the
        // circle where it was.
        var cursorPositionDegree = GetCursorGeoPosition(currentMousePosition);
        GeoPosition = cursorPositionDegree;
        Redraw();
        // The press both places the circle and marks it as newly drawn; each later move keeps
        // dragging it under the cursor.
        _currentInteractionMode = InteractionMode.DrawingNew;

        return true;
    }
    ///<inheritdoc/>
    public override void HandlePointerMoved(Point currentMousePosition)
    {
        if (CurrentControl is not Ellipse)
            return;
        // The circle follows the cursor on every move, whatever the interaction mode is.
        var cursorPositionDegree = GetCursorGeoPosition(currentMousePosition);
        GeoPosition = cursorPositionDegree;
        Redraw();
    }

    ///<inheritdoc/>
    public override List<Point>? GetListOfShapePoints()
    {
        if (CurrentControl == null)
        {
            return new List<Point>();
        }
        // Measurement is invalidated before the centre is read, so the control's layout is
        // recomputed on the next layout pass.
        CurrentControl.InvalidateMeasure();
        var centerPoint = GetControlCenterPoint();
        // The points are the four compass points at one radius from the centre, then the centre
        // itself; with diameter 30 and centre (100,100) they are (100,85), (100,115), (85,100),
        // (115,100) and (100,100).
        var pointTop = new Point(centerPoint.X, centerPoint.Y - Diameter / 2); // Top
        var pointDown = new Point(centerPoint.X, centerPoint.Y + Diameter / 2); // Down
        var pointLeft = new Point(centerPoint.X - Diameter / 2, centerPoint.Y); // Left
        var pointRight = new Point(centerPoint.X + Diameter / 2, centerPoint.Y); // Right
        return new List<Point>
                    {
                        pointTop,
                        pointDown,
                        pointLeft,
                        pointRight,
                        centerPoint
                    };
    }

    ///<inheritdoc/>
    public override bool IsSelectedPointInShape(Point currentMousePosition, out Point closestPoint, out bool movingEntireShape, out bool resizingShape)
    {
        // Only a click near the centre cross counts as a hit, and it always means moving the whole
        // circle, never resizing it.
        if (IsClickNearCrossCenter(currentMousePosition, out var resultPoint))
        {
            _currentInteractionMode = InteractionMode.MovingShape;
            CanvasControl.SetCursor(StandardCursorType.SizeAll);
            closestPoint = resultPoint;
            movingEntireShape = true;
            resizingShape = false;
            return true;
        }

        closestPoint = default;
        movingEntireShape = false;
        resizingShape = false;
        return false;
    }
    #endregion
}
