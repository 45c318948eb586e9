using System;
using System.Collections.Generic;
using System.Globalization;
using Avalonia.Data.Converters;
using Avalonia.Media;

namespace CylaRix.Converters
{
    /// <summary>
    /// Tells whether a palette button's brush (first value) holds the selected colour (second value).
    /// </summary>
    public class SelectedColorConverter : IMultiValueConverter
    {
        public object Convert(IList<object?> values, Type targetType, object? parameter, CultureInfo culture)
        {
            if (values.Count != 2 || values[0] is not ISolidColorBrush brush || values[1] is not Color color)
            {
                return false;
            }

            return brush.Color == color;
        }
    }
}
