/*
 * Turns a color string from a binding into a frozen SolidColorBrush. It returns one shared fixed
 * brush when the value is not a string, is empty or whitespace, or cannot be parsed by
 * ColorConverter. Converting back is not supported.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace ValidationForm
{
    public class HexToBrushConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var hex = value as string;
            if (string.IsNullOrWhiteSpace(hex))
            {
                return Fallback;
            }

            try
            {
                // ColorConverter throws on text it cannot parse, and the catch below turns that
                // into the fallback brush instead of a binding error.
                var color = (Color)ColorConverter.ConvertFromString(hex);
                return CreateFrozen(color);
            }
            catch
            {
                return Fallback;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// It is built once and frozen, so the same instance is returned for every failed
        /// conversion.
        /// </summary>
        private static readonly SolidColorBrush Fallback = CreateFrozen(Color.FromRgb(96, 94, 92));

        private static SolidColorBrush CreateFrozen(Color color)
        {
            var brush = new SolidColorBrush(color);
            // A frozen brush is immutable and can be shared across threads and bindings without
            // change tracking.
            brush.Freeze();
            return brush;
        }
    }
}
