using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Avalonia.Data.Converters;

namespace CylaRix.Converters;

/// <summary>
/// Joins the bound values into one string, with the converter parameter (if any) between them.
/// </summary>
public class StringConcatenationConverter : IMultiValueConverter
{
    public object Convert(IList<object?> values, Type targetType, object? parameter, CultureInfo culture)
    {
        return string.Join(parameter as string ?? string.Empty, values.Select(value => value?.ToString()));
    }
}
