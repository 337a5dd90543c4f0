using System;
using System.Globalization;
using Avalonia.Data.Converters;
using Avalonia.Media;

namespace TALRORO.DriveMapping.Control
{
    /// <summary>
    /// Row colours of the drive lists by the row's isChecked: a checked row is highlighted.
    /// </summary>
    public abstract class RowCheckedBrushConverter : IValueConverter
    {
        private readonly IBrush _checkedBrush;
        private readonly IBrush _uncheckedBrush;

        protected RowCheckedBrushConverter(IBrush checkedBrush, IBrush uncheckedBrush)
        {
            _checkedBrush = checkedBrush;
            _uncheckedBrush = uncheckedBrush;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is bool isChecked && isChecked ? _checkedBrush : _uncheckedBrush;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    public class RowCheckedBackgroundConverter : RowCheckedBrushConverter
    {
        public RowCheckedBackgroundConverter()
            : base(new SolidColorBrush(Color.Parse("#E4EDFB")), Brushes.Transparent)
        {
        }
    }

    public class RowCheckedBackgroundHoverConverter : RowCheckedBrushConverter
    {
        public RowCheckedBackgroundHoverConverter()
            : base(new SolidColorBrush(Color.Parse("#D7E4FA")), new SolidColorBrush(Color.Parse("#F3F7FF")))
        {
        }
    }

    public class RowCheckedForegroundConverter : RowCheckedBrushConverter
    {
        public RowCheckedForegroundConverter()
            : base(new SolidColorBrush(Color.Parse("#1F2D4C")), new SolidColorBrush(Color.Parse("#232B3A")))
        {
        }
    }
}
