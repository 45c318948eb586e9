/*
 * Builds a Thickness from four bound values in left, top, right, bottom order, scaling each side
 * by its own multiplier.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Avalonia;
using Avalonia.Controls.Converters;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;

namespace CylaRix.Converters
{
    /// <summary>
    /// Constructs a <see cref="Thickness"/> instance from double values in list of objects.
    /// </summary>
    public class ThicknessConstructConverter : IMultiValueConverter
    {
        public object Convert(IList<object?> values, Type targetType, object? parameter, CultureInfo culture)
        {
            // Any other count yields an all-zero Thickness.
            if (values.Count != 4)
            {
                return default(Thickness);
            }

            // Only boxed doubles are used; null, an int or any other type counts as 0. Example:
            // values 10, 5, 4, 2 with LeftMultiplier 0.5 give Thickness(5, 5, 4, 2).
            return new Thickness((values[0] as double? ?? 0d) * LeftMultiplier,
                                 (values[1] as double? ?? 0d) * TopMultiplier,
                                 (values[2] as double? ?? 0d) * RightMultiplier,
                                 (values[3] as double? ?? 0d) * BottomMultiplier
                                 );

        }

        public double LeftMultiplier { get; set; } = 1;
        public double RightMultiplier { get; set; } = 1;
        public double TopMultiplier { get; set; } = 1;
        public double BottomMultiplier { get; set; } = 1;
    }
}
