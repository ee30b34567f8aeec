/*
 * Backs a secondary reading shown as one combined value-and-unit string plus a parameter label.
 * Stop puts it into a stopped state and the next ReadingValue clears it. No setter notifies, so
 * the view changes only when Refresh or Stop runs.
 */
using Prism.Mvvm;
using DalroNia.Models;
using System;

namespace DalroNia.ViewModels.Device
{
    public class Reading2ViewModel : BindableBase
    {
        private double _readingValue;
        private string _readingUnit;
        private string _unit;
        private string _readingParameter;
        private bool _stopped;

        /// <summary>
        /// Joins the formatted value and unit with a space, e.g. a value formatted as 12.3 with
        /// unit "ppmv" gives "12.3 ppmv". When stopped it shows a placeholder with no unit.
        /// </summary>
        public string ReadingValueAndUnit => _stopped ? "---.-" : Conversions.FormatValue(_readingValue, _unit) + " " + _readingUnit;

        public double ReadingValue
        {
            get => _readingValue;
            set
            {
                // The stopped state is cleared before the tolerance check, so even an unchanged
                // reading resumes the display.
                _stopped = false;

                // Changes under 0.001 keep the previous value.
                if (Math.Abs(_readingValue - value) < 0.001)
                {
                    return;
                }

                _readingValue = value;
            }
        }

        public string ReadingUnit
        {
            get => _readingUnit;
            set
            {
                if (_readingUnit == value)
                {
                    return;
                }

                _readingUnit = value;
            }
        }

        public string Unit
        {
            set
            {
                if (_unit == value)
                {
                    return;
                }

                _unit = value;
            }
        }

        public string ReadingParameter
        {
            get => _stopped ? string.Empty : _readingParameter;
            set
            {
                if (_readingParameter == value)
                {
                    return;
                }

                _readingParameter = value;
            }
        }

        public void Stop()
        {
            _stopped = true;
            Refresh();
        }

        /// <summary>
        /// Call this after setting values, since none of the setters announce changes.
        /// </summary>
        public void Refresh()
        {
            RaisePropertyChanged(nameof(ReadingValueAndUnit));
            RaisePropertyChanged(nameof(ReadingParameter));
        }
    }
}
