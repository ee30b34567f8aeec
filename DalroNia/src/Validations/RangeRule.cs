/*
 * Checks that a value, converted to the comparable type V by its TypeDescriptor converter, lies
 * between MinValue and MaxValue.
 */
using System;
using System.ComponentModel;
using System.Globalization;

namespace DalroNia.Validations
{
    public class RangeRule<T, V> : IValidationRule<T>
           where V : IComparable
    {
        public string ValidationMessage { get; set; }

        public V MinValue { get; set; }

        public V MaxValue { get; set; }

        public bool Check(T t)
        {
            // Conversion uses the invariant culture, and both bounds are inclusive: with MinValue
            // 1 and MaxValue 10, an input of "10" passes.
            var converted = (V)TypeDescriptor.GetConverter(typeof(V)).ConvertFrom(null, CultureInfo.InvariantCulture, t);

            // now do a series of comparisons
            return (converted.CompareTo(MinValue) >= 0) && (converted.CompareTo(MaxValue) <= 0);
        }
    }
}
