/*
 * Backs a popup that collects an ambient temperature in the unit set in preferences and returns it
 * to the calling page under the "ambient" key. Typed text goes through Text into Value, with the
 * sign toggle applied. Accept checks the value against the atmospheric temperature range; when it
 * is outside that range, it clamps the value, turns the text red and keeps the popup open. The
 * units code received on navigation is not used for the label or for validation; it is only sent
 * back.
 */
using Prism.Commands;
using Prism.Navigation;
using DalroNia.Drawing;
using DalroNia.Models;
using DalroNia.Services;
using System;
using System.Windows.Input;
using Xamarin.Forms;

namespace DalroNia.ViewModels.Popups
{
    public class PercentRhPopupViewModel : ViewModelBase
    {
        double? _value;
        bool _isInvalid;
        string _unitsLabel;

        string _key;
        string _units;
        /// <summary>
        /// While true, positive numbers typed in are stored negated and PlusMinusColor turns red.
        /// </summary>
        bool _isNegative;

        readonly IPreferencesService _preferencesService;
        public ICommand PlusMinusCommand { get; }
        public ICommand CancelCommand { get; }
        public ICommand AcceptCommand { get; }

        public Color TextColor => IsInvalid ? Color.Red : Color.Black;

        public Color PlusMinusColor => _isNegative ? Color.Red : Color.White;

        public double? Value
        {
            get => _value;
            set
            {
                // Only exact repeats are skipped, because double.Epsilon is the smallest positive
                // double; a null on either side always assigns.
                if (_value != null && value != null && Math.Abs(_value.Value - value.Value) < double.Epsilon)
                    return;

                _value = value;
                RaisePropertyChanged(nameof(Text));
            }
        }

        public string Text
        {
            get => _value?.ToString();
            set
            {
                // Unparsable or empty text leaves Value as it was.
                if (double.TryParse(value, out var result))
                {
                    if (_isNegative && result > 0.0)
                        result *= -1.0;

                    Value = result;
                }
            }
        }

        public bool IsInvalid
        {
            get => _isInvalid;
            set
            {
                SetProperty(ref _isInvalid, value);
                RaisePropertyChanged(nameof(TextColor));
            }
        }

        public string UnitsLabel
        {
            get => _unitsLabel;
            set => SetProperty(ref _unitsLabel, value);
        }

        public PercentRhPopupViewModel(INavigationService navigationService, IPreferencesService preferencesService)
            : base(navigationService)
        {
            _preferencesService = preferencesService;
            PlusMinusCommand = new DelegateCommand(TogglePlusMinus);
            CancelCommand = new DelegateCommand(OnCancel);
            AcceptCommand = new DelegateCommand(OnAccept);
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            _key = (string)parameters["key"];
            _units = (string)parameters["units"];

            // The label follows the preferred temperature unit; any other preference value leaves
            // UnitsLabel unset.
            switch(_preferencesService.TemperatureUnit)
            {
                case "degf": UnitsLabel = "°F DP"; break;
                case "degc": UnitsLabel = "°C DP"; break;
            }
        }

        private void TogglePlusMinus()
        {
            _isNegative = !_isNegative;
            Value *= -1.0;
            RaisePropertyChanged(nameof(PlusMinusColor));
        }

        private bool Validate()
        {
            if (Value == null)
                return false;

            // Any preference other than "degc" is treated as Fahrenheit for the comparison.
            var units = _preferencesService.TemperatureUnit;
            var celsius = units == "degc" ? Value.Value : Conversions.FahrenheitToCelsius(Value.Value);

            if (celsius < Calculations.Atmospheric_MinTemperature)
            {
                IsInvalid = true;
                // Ceiling here, and Floor for the maximum, keep the clamped value inside the range
                // after rounding to whole degrees in the displayed unit.
                Value = Math.Ceiling(Conversions.FromCelsius(Calculations.Atmospheric_MinTemperature, units));
            }
            else if (celsius > Calculations.Atmospheric_MaxTemperature)
            {
                IsInvalid = true;
                Value = Math.Floor(Conversions.FromCelsius(Calculations.Atmospheric_MaxTemperature, units));
            }
            else
            {
                IsInvalid = false;
            }

            // The result is read back from IsInvalid, which every branch above sets.
            return !IsInvalid;
        }

        private void OnCancel()
        {
            NavigationService.GoBackAsync();
        }

        private void OnAccept()
        {
            if (!Validate())
                return;

            // requestType is Mcu here as well, but the value is sent under "ambient" rather than
            // "value".
            var navigationParameters = new NavigationParameters
            {
                { "key", _key },
                { "requestType", RequestType.Mcu },
                { "units", _units },
                { "ambient", Value }
            };

            _ = NavigationService.GoBackAsync(navigationParameters);
        }
    }
}
