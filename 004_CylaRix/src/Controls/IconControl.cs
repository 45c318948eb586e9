using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Shapes;
using Avalonia.Media;
using Avalonia.Styling;
using Avalonia.Metadata;

namespace CylaRix.Controls
{
    /// <summary>
    /// The main intent of this control is to draw an icon specified with 
    /// the ability to draw a border with a configurable stroke.
    /// </summary>
    public class IconControl : TemplatedControl
    {
        /// <summary>
        /// No default is given, so Path is null until set and the template draws nothing.
        /// </summary>
        public static readonly StyledProperty<Geometry> PathProperty =
            AvaloniaProperty.Register<IconControl, Geometry>(nameof(Path));

        /// <summary>
        /// Off by default, so an icon has no border unless a style or setter turns it on.
        /// </summary>
        public static readonly StyledProperty<bool> BorderedProperty =
            AvaloniaProperty.Register<IconControl, bool>(nameof(Bordered), false);

        /// <summary>
        /// Defines the <see cref="StrokeThickness"/> property.
        /// </summary>
        public static readonly StyledProperty<double> StrokeThicknessProperty =
            Shape.StrokeThicknessProperty.AddOwner<IconControl>();

        /// <summary>
        /// Gets or sets the path to draw.
        /// </summary>
        public Geometry Path
        {
            get => GetValue(PathProperty);
            set => SetValue(PathProperty, value);
        }
        /// <summary>
        /// Gets or sets whether a border is drawn.
        /// </summary>
        public bool Bordered
        {
            get { return GetValue(BorderedProperty); }
            set { SetValue(BorderedProperty, value); }
        }

        /// <summary>
        /// Gets or sets the stroke thickness.
        /// </summary>
        public double StrokeThickness
        {
            get { return GetValue(StrokeThicknessProperty); }
            set { SetValue(StrokeThicknessProperty, value); }
        }
    }
}
