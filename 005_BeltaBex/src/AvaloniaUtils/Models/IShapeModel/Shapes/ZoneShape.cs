using System;
using System.Collections.Generic;

namespace BeltaBex.AvaloniaUtils.Models.IShapeModel.Shapes;

/// <summary>
/// The zone of coverage ("ZoneCouverture") of the DP1 situation map: a circle centred on the
/// project's geo position, with a centre cross.
/// </summary>
public class ZoneShape : CircleShape
{
    public ZoneShape(Guid? id = null) : base(id)
    {
        Name = "ZoneCouverture";
        ShapeName = "ZoneCouverture";
        ViewVisibility = new List<string> { "DP1" };
        IsShapeCenterCrossIsRequired = true;
    }

    /// <summary>
    /// Shows or hides the centre cross.
    /// </summary>
    public void ShowCenterCross(bool isVisible)
    {
        IsShapeCenterCrossIsRequired = isVisible;
        if (isVisible)
            ShowCenterCross();
        else
            HideCenterCross();
    }
}
