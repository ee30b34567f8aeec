/*
 * Binding converter that turns a collection of strings into its first entry, giving null when the
 * value is not an ICollection<string> or is empty; converting back throws NotSupportedException.
 */
using Xamarin.Forms;
using System;
using System.Globalization;
using System.Collections.Generic;
using System.Linq;


namespace DalroNia.Converters
{
    public class FirstValidationErrorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var collection = value as ICollection<string>;
            // The Count check ensures ElementAt(0) is reached only when an element exists.
            if (collection != null && collection.Count > 0)
            {
                return collection.ElementAt(0);
            }
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
