using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Avalonia.Data.Converters;

namespace CylaRix.Converters
{
    /// <summary>
    /// Multiplies its numeric values, e.g. a length in metres by the pixels per metre.
    /// </summary>
    public class MultiplyConverter : IMultiValueConverter
    {
        public static readonly MultiplyConverter Instance = new();

        public object Convert(IList<object?> values, Type targetType, object? parameter, CultureInfo culture)
        {
            return values.Aggregate(1d, (product, value) => product * (value is IConvertible number ? number.ToDouble(culture) : 0d));
        }
    }
}
