/*
 * Formats a single bound ID for display through RDPMethod.GetIDWithSpace. An unset value shows as
 * an empty string, and any other number of inputs yields false. Conversion is one-way only.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Avalonia;
using Avalonia.Data.Converters;
using TALRORO.Common.Util;

namespace SharedUI.ViewModels;

public class RemoteHistoryConverterBinding : IMultiValueConverter {
    public RemoteHistoryConverterBinding()
    {
    }

    public object? Convert(IList<object?> values, Type targetType, object? parameter, CultureInfo culture)
    {
        if (values.Count == 1)
        {
            if (values[0] == AvaloniaProperty.UnsetValue)
            {
                return "";
            }

            if (values[0] != AvaloniaProperty.UnsetValue)
            {
                var value = (string)values[0];
                return RDPMethod.GetIDWithSpace(value);
            }
        }
        
        return false;
    }
    public object? ConvertBack(object? value, Type targetType, object? parameter, System.Globalization.CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
