/*
 * A Viewbox that still measures its content but asks for no space, so its parent's layout alone
 * sets its size.
 */
using Avalonia;
using Avalonia.Media;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;

namespace CylaRix.Controls
{
    public class FlexibleViewbox : Viewbox
    {
        protected override Size MeasureOverride(Size availableSize)
        {
            
            // The base measure runs so the child gets measured, even though its result is
            // discarded.
            base.MeasureOverride(availableSize);
            return new Size();
        }
    }
}
