using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Media;

namespace BeltaBex.AvaloniaUtils.Models.IShapeModel.Bases;

/// <summary>
/// Base for the shapes drawn as one control (ellipse, line, image, border, text block) whose canvas
/// left/top is the shape's Position. Colours, stroke and text are read from and written to that
/// control, but for a text block's stroke: it saves none, so its text keeps its own colour. A press
/// inside the shape lets it be dragged.
/// </summary>
public abstract class ControlsBase : ShapeBase
{
    /// <summary>
    /// The control added to the canvas; derived classes build it in their constructor.
    /// </summary>
    protected Control? CurrentControl { get; set; }

    /// <summary>
    /// Offset between the cursor and the shape's Position when a drag starts, so the shape does not
    /// jump under the cursor.
    /// </summary>
    protected Point InitialOffsetFromCursor { get; set; }

    public override Control GetDrawableElement() => CurrentControl!;

    public override void OnShapeInit()
    {
    }

    public override string Text
    {
        get => (CurrentControl as TextBlock)?.Text ?? base.Text;
        set
        {
            if (CurrentControl is TextBlock textBlock) textBlock.Text = value;
            base.Text = value;
        }
    }

    public override Color ShapeFillColor
    {
        get => CurrentControl switch
        {
            TextBlock textBlock => (textBlock.Background as ISolidColorBrush)?.Color ?? Colors.Transparent,
            Border border => (border.Background as ISolidColorBrush)?.Color ?? Colors.Transparent,
            Shape shape => (shape.Fill as ISolidColorBrush)?.Color ?? Colors.Transparent,
            _ => base.ShapeFillColor
        };
        set
        {
            switch (CurrentControl)
            {
                case TextBlock textBlock: textBlock.Background = new SolidColorBrush(value); break;
                case Border border: border.Background = new SolidColorBrush(value); break;
                case Shape shape: shape.Fill = new SolidColorBrush(value); break;
                default: base.ShapeFillColor = value; break;
            }
        }
    }

    public override Color ShapeStrokeColor
    {
        get => CurrentControl switch
        {
            Border border => (border.BorderBrush as ISolidColorBrush)?.Color ?? Colors.Black,
            Shape shape => (shape.Stroke as ISolidColorBrush)?.Color ?? Colors.Black,
            _ => base.ShapeStrokeColor
        };
        set
        {
            switch (CurrentControl)
            {
                case Border border: border.BorderBrush = new SolidColorBrush(value); break;
                case Shape shape: shape.Stroke = new SolidColorBrush(value); break;
                default: base.ShapeStrokeColor = value; break;
            }
        }
    }

    public override double StrokeThickness
    {
        get => (CurrentControl as Shape)?.StrokeThickness ?? base.StrokeThickness;
        set
        {
            if (CurrentControl is Shape shape) shape.StrokeThickness = value;
            base.StrokeThickness = value;
        }
    }

    public override void HandlePointerMoved(Point currentMousePosition)
    {
        if (CurrentInteractionMode == InteractionMode.MovingShape)
            MoveControlWithinCanvas(currentMousePosition);
    }

    /// <summary>
    /// Moves the shape with the cursor, keeping the grab offset; a position outside the canvas is
    /// refused.
    /// </summary>
    protected virtual void MoveControlWithinCanvas(Point currentMousePosition)
    {
        var newPosition = currentMousePosition - InitialOffsetFromCursor;
        if (!CheckPointWithinCanvas(newPosition))
            return;

        SetPosition(newPosition);
    }

    public override bool IsClickNearCrossCenter(Point currentMousePosition, out Point centerPoint)
    {
        centerPoint = GetControlCenterPoint();
        return IsClickNearShapePoint(currentMousePosition, centerPoint);
    }

    /// <summary>
    /// The controls are centred on their Position by their render transform.
    /// </summary>
    protected Point GetControlCenterPoint() => GetShapeCenterPoint();
}
