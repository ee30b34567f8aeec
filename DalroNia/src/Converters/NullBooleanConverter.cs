/*
 * Two-way converter that passes a bool through unchanged in both directions; its only effect is
 * the unboxing cast, which throws for null or a non-bool value.
 */
using Xamarin.Forms;
using System;
using System.Globalization;

namespace DalroNia.Converters
{
    public class NullBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return ((bool)value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return ((bool)value);
        }
    }
}
