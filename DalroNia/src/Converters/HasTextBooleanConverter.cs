/*
 * Binding converter that yields true when the bound string holds at least one non-whitespace
 * character; null, empty or all-whitespace text gives false.
 */
using Xamarin.Forms;
using System;
using System.Globalization;

namespace DalroNia.Converters
{
    public class HasTextBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The cast throws InvalidCastException when the value is neither a string nor null.
            return !string.IsNullOrWhiteSpace((string)value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
