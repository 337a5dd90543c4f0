/*
 * Multi-binding converter that turns three bound booleans into a title by calling
 * ExtendingWindowManager.Instance.GetTitle.
 */
using Avalonia;
using Avalonia.Data.Converters;
using SharedUI.ExtensionWindow;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace SharedUI.ViewModels
{
    public class ExtensionWindowConverterBinding : IMultiValueConverter
    {
        public object? Convert(IList<object?> values, Type targetType, object? parameter, CultureInfo culture)
        {
            // A value count other than three yields a boxed false instead of a string. If any of
            // the three values is still unset, as before a binding resolves, the result is an
            // empty string.
            if (values.Count == 3)
            {
                if (values[0] != AvaloniaProperty.UnsetValue &&
                    values[1] != AvaloniaProperty.UnsetValue &&
                    values[2] != AvaloniaProperty.UnsetValue)
                {
                    // These casts unbox, so a null value throws NullReferenceException and a
                    // non-bool value throws InvalidCastException.
                    return ExtendingWindowManager.Instance.GetTitle((bool)values[0], (bool)values[1], (bool)values[2]);
                }
                else
                    return "";
            }
            else
                return false;
        }
    }
}
