/*
 * Two-way converter between int and bool: any non-zero int becomes true, and back, true becomes 1
 * and false 0, so -5 round-trips to 1.
 */
using Xamarin.Forms;
using System;
using System.Globalization;

namespace DalroNia.Converters
{
    public class IntToBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (int)value != 0;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (bool)value ? 1 : 0;
        }
    }
}
