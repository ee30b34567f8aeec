/*
 * Binding converter that yields true when the bound value, read as a double, is at least the
 * converter parameter; ConvertBack returns 0 whatever it receives.
 */
using Xamarin.Forms;
using System;
using System.Globalization;

namespace DalroNia.Converters
{
    public class GreaterOrEqualBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            double target = System.Convert.ToDouble(parameter);
            double initial = System.Convert.ToDouble(value);
            return (initial >= target);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return 0;
        }
    }
}
