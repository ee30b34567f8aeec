/*
 * Binding converter that yields true when the bound int equals the integer parsed from the string
 * parameter, so value 2 with parameter "2" gives true.
 */
using System;
using System.Globalization;
using System.Linq;
using Xamarin.Forms;

namespace DalroNia.Converters
{
    public class IntegerCompareConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var refValue = (int)value;
            // int.Parse throws on a null or non-numeric parameter, and the unboxing cast above
            // needs a boxed int.
            var comparer = int.Parse((string)parameter);
            if (refValue.Equals(comparer))
            {
                return true;
            }
            return false;
        }

        // conversion from target back to value is not supported
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var refValue = System.Convert.ToInt32(value);
            // Both inputs are still converted here, so a non-numeric value or parameter throws
            // before false is returned.
            var comparer = int.Parse((string)parameter);
            return false;
        }
    }
}
