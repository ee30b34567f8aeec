/*
 * Two-way converter that inverts a bool in both directions, so a true source shows false and
 * writing false back stores true; non-bool values throw on the cast.
 */
using Xamarin.Forms;
using System;
using System.Globalization;

namespace DalroNia.Converters
{
    public class NegateBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !((bool)value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !((bool)value);
        }
    }
}
