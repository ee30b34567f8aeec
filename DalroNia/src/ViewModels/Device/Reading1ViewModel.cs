/*
 * Backs the main gauge for one sensor reading: the formatted value, unit and parameter labels,
 * needle position, scale and range limits, log scale, colour and label visibility. Stop puts the
 * gauge into a stopped state: the text shows a placeholder and the needle rests at the range
 * minimum. The next ReadingValue assignment clears that state. Several setters store values
 * without notifying, so callers set them and then call Refresh to push the dependent text to the
 * view.
 */
using Prism.Mvvm;
using DalroNia.Models;
using System;

namespace DalroNia.ViewModels.Device
{
    public class Reading1ViewModel : BindableBase
    {
        private double _readingValue;
        private double _scaleValue;
        private string _readingUnit;
        private string _readingParameter;
        private bool _stopped;
        private string _unit;
        private bool _log10Scale;
        private double _scaleMin;
        private double _scaleMax;
        private double _rangeMin;
        private double _rangeMax;

        /// <summary>
        /// Formats with the last Unit assigned. Because ReadingValue notifies only itself, this
        /// text updates only through Refresh or Stop.
        /// </summary>
        public string ReadingDisplayValue => _stopped ? "---.-" : Conversions.FormatValue(_readingValue, _unit);

        public double ReadingValue
        {
            get => _readingValue;
            set
            {
                // Any new value, even an unchanged one, leaves the stopped state. The labels and
                // needle still wait for Refresh.
                _stopped = false;
                _readingValue = value;
                RaisePropertyChanged(nameof(ReadingValue));
            }
        }

        public double ScaleValue
        {
            // While stopped the needle sits at RangeMin, truncated toward zero by the int cast,
            // e.g. -20.7 gives -20 and 3.9 gives 3.
            get => _stopped ? (int)_rangeMin : _scaleValue;
            set
            {
                if (_scaleValue == value)
                {
                    return;
                }

                _scaleValue = value;
                RaisePropertyChanged(nameof(ScaleValue));
            }
        }

        public string ReadingUnit
        {
            // Changes here are not announced. Refresh raises them.
            get => _stopped ? string.Empty : _readingUnit;
            set
            {
                if (_readingUnit == value)
                {
                    return;
                }

                _readingUnit = value;
            }
        }

        /// <summary>
        /// Write-only. It is used only as the format argument for the display text.
        /// </summary>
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

        public bool ShowLabels
        {
            get => _showLabels;
            set
            {
                if (_showLabels == value)
                {
                    return;
                }

                _showLabels = value;
                RaisePropertyChanged(nameof(ShowLabels));
            }
        }

        public double ScaleMin
        {
            get => _scaleMin;
            set
            {
                // The minimum uses a near-zero tolerance, but ScaleMax and RangeMax ignore changes
                // under 0.1, so 100 to 100.05 leaves the maximum unchanged.
                if (Math.Abs(_scaleMin - value) < 0.0000001)
                {
                    return;
                }

                _scaleMin = value;
                RaisePropertyChanged(nameof(ScaleMin));
            }
        }

        public double ScaleMax
        {
            get => _scaleMax;
            set
            {
                if (Math.Abs(_scaleMax - value) < 0.1)
                {
                    return;
                }

                _scaleMax = value;
                RaisePropertyChanged(nameof(ScaleMax));
            }
        }

        public double RangeMin
        {
            get => _rangeMin;
            set
            {
                if (Math.Abs(_rangeMin - value) < 0.0000001)
                {
                    return;
                }

                _rangeMin = value;
                RaisePropertyChanged(nameof(RangeMin));
            }
        }

        public double RangeMax
        {
            get => _rangeMax;
            set
            {
                if (Math.Abs(_rangeMax - value) < 0.1)
                {
                    return;
                }

                _rangeMax = value;
                RaisePropertyChanged(nameof(RangeMax));
            }
        }

        public bool Log10Scale
        {
            get => _log10Scale;
            set => SetProperty(ref _log10Scale, value);
        }

        public string SensorColor
        {
            get => _sensorColor;
            set => SetProperty(ref _sensorColor, value);
        }

        private string _sensorColor = "#FF0000";
        private bool _showLabels = true;

        /// <summary>
        /// Refresh must follow so that every stopped-state getter is re-read by the view.
        /// </summary>
        public void Stop()
        {
            _stopped = true;
            Refresh();
        }

        public void Refresh()
        {
            // Raises only the members that depend on _stopped or on the silent setters. ScaleMin,
            // ScaleMax and the other notifying properties are left alone.
            RaisePropertyChanged(nameof(ReadingDisplayValue));
            RaisePropertyChanged(nameof(ReadingUnit));
            RaisePropertyChanged(nameof(ReadingParameter));
            RaisePropertyChanged(nameof(ScaleValue));
        }
    }
}
