/*
 * Backs a popup that collects one numeric reading in a unit chosen on navigation, shows a label
 * for that unit, and returns the reading to the calling page. OnNavigatedTo must run first,
 * because it stores the key and units code that Validate and OnAccept rely on. Typed text goes
 * through TemperatureText into Value, with the sign-toggle state applied. Accept checks the value
 * against per-unit bounds; when it is out of range, it clamps the value, shows it in red and keeps
 * the popup open so a second press can accept the corrected number. Cancel goes back without any
 * parameters.
 */
using Prism.Commands;
using Prism.Navigation;
using DalroNia.Drawing;
using DalroNia.Models;
using System;
using System.Windows.Input;
using Xamarin.Forms;

namespace DalroNia.ViewModels.Popups
{
    public class McuPopupViewModel : ViewModelBase
    {
        /// <summary>
        /// Entered reading in the units given by _units; null until the user types a parsable
        /// number.
        /// </summary>
        double? _value;
        bool _isInvalid;
        bool _hasPlusMinus;
        string _unitsLabel;

        string _key;
        string _units;
        /// <summary>
        /// Sign-toggle state; while true, positive numbers typed in are stored negated and
        /// PlusMinusColor turns red.
        /// </summary>
        bool _isNegative;

        public ICommand PlusMinusCommand { get; }
        public ICommand CancelCommand { get; }
        public ICommand AcceptCommand { get; }

        public Color DisplayTextColor => IsInvalid ? Color.Red : Color.Black;

        public Color PlusMinusColor => _isNegative ? Color.Red : Color.White;

        public double? Value
        {
            get => _value;
            set
            {
                // Only skips exact repeats: double.Epsilon is the smallest positive double, so any
                // real difference is assigned. A null on either side is always assigned.
                if (_value != null && value != null && Math.Abs(_value.Value - value.Value) < double.Epsilon)
                    return;

                _value = value;
                // Only TemperatureText is raised, so the entry text refreshes after clamping or a
                // sign flip; no change event is raised for Value itself.
                RaisePropertyChanged(nameof(TemperatureText));
            }
        }

        public string TemperatureText
        {
            get => _value?.ToString();
            set
            {
                // Unparsable text, including an empty field, leaves Value unchanged rather than
                // clearing it.
                if (double.TryParse(value, out var result))
                {
                    // Only positive results are flipped, so with the toggle on, "-5" stays -5 and
                    // "5" becomes -5.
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
                // DisplayTextColor is computed from IsInvalid, so its change event has to be
                // raised here.
                SetProperty(ref _isInvalid, value);
                RaisePropertyChanged(nameof(DisplayTextColor));
            }
        }

        public bool HasPlusMinus
        {
            get => _hasPlusMinus;
            set => SetProperty(ref _hasPlusMinus, value);
        }

        public string UnitsLabel
        {
            get => _unitsLabel;
            set => SetProperty(ref _unitsLabel, value);
        }

        public McuPopupViewModel(INavigationService navigationService)
            : base(navigationService)
        {
            PlusMinusCommand = new DelegateCommand(TogglePlusMinus);
            CancelCommand = new DelegateCommand(OnCancel);
            AcceptCommand = new DelegateCommand(OnAccept);
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            _key = (string)parameters["key"];
            _units = (string)parameters["units"];

            // The sign button is offered only for the two dew-point temperature units.
            HasPlusMinus = _units is "degc" or "degf";

            // A units code matching no case leaves UnitsLabel as it was.
            switch (_units)
            {
                case "lbmmscf": UnitsLabel = "lb/MMSCF"; break;
                case "degf": UnitsLabel = "°F DP"; break;
                case "degc": UnitsLabel = "°C DP"; break;
                case "gkg": UnitsLabel = "g/kg"; break;
                case "ppmv": UnitsLabel = "ppm(V)"; break;
                case "ppbv": UnitsLabel = "ppb(V)"; break;
                case "pa": UnitsLabel = "SVP Pa"; break;
                case "mgm3": UnitsLabel = "mg/m³"; break;
                case "grainslb": UnitsLabel = "Grains/lb"; break;
                case "lbslb": UnitsLabel = "Lbs/lb"; break;
            }
        }

        private void TogglePlusMinus()
        {
            // A null Value stays null when multiplied, so toggling before typing only affects the
            // sign of later input.
            _isNegative = !_isNegative;
            Value *= -1.0;
            RaisePropertyChanged(nameof(PlusMinusColor));
        }

        /// <summary>
        /// Returns true only when Value is non-null and, for the units with a branch below, within
        /// that unit's bounds. When a bound is broken, it sets IsInvalid and overwrites Value with
        /// that bound, so the next Accept normally passes.
        /// </summary>
        private bool Validate()
        {
            if (Value == null)
                return false;

            if(_units is "degc" or "degf")
            {
                // Temperature limits are held in Celsius, so a Fahrenheit entry is converted
                // before it is compared.
                var celsius = _units == "degc" ? Value.Value : Conversions.FahrenheitToCelsius(Value.Value);

                if(celsius < Calculations.DewPointAtmospheric_MinTemperature)
                {
                    IsInvalid = true;
                    // Rounding the bound up keeps the clamped value inside the range in whole
                    // units. For example, a converted minimum of -112.3 becomes -112, which passes
                    // the next check.
                    Value = Math.Ceiling(Conversions.FromCelsius(Calculations.DewPointAtmospheric_MinTemperature, _units));
                    return false;
                }

                if (celsius > Calculations.DewPointAtmospheric_MaxTemperature)
                {
                    IsInvalid = true;
                    // Rounded down for the same reason: a converted maximum of 212.7 becomes 212,
                    // which stays under the limit.
                    Value = Math.Floor(Conversions.FromCelsius(Calculations.DewPointAtmospheric_MaxTemperature, _units));
                    return false;
                }
            }

            if(_units is "ppmv")
            {
                if (Value < Calculations.MinPpmV)
                {
                    IsInvalid = true;
                    Value = Calculations.MinPpmV;
                    return false;
                }

                if (Value > Calculations.MaxPpmV)
                {
                    IsInvalid = true;
                    Value = Calculations.MaxPpmV;
                    return false;
                }
            }

            if (_units is "pa")
            {
                if (Value < Calculations.MinSvpPa)
                {
                    IsInvalid = true;
                    Value = Calculations.MinSvpPa;
                    return false;
                }

                if (Value > Calculations.MaxSvpPa)
                {
                    IsInvalid = true;
                    Value = Calculations.MaxSvpPa;
                    return false;
                }
            }

            if (_units is "lbmmscf")
            {
                if (Value < Calculations.MinLbMmscf)
                {
                    IsInvalid = true;
                    Value = Calculations.MinLbMmscf;
                    return false;
                }

                if (Value > Calculations.MaxLbMmscf)
                {
                    IsInvalid = true;
                    Value = Calculations.MaxLbMmscf;
                    return false;
                }
            }

            if (_units is "mgm3")
            {
                if (Value < Calculations.MinMgM3)
                {
                    IsInvalid = true;
                    Value = Calculations.MinMgM3;
                    return false;
                }

                if (Value > Calculations.MaxMgM3)
                {
                    IsInvalid = true;
                    Value = Calculations.MaxMgM3;
                    return false;
                }
            }

            // ppbv, grainslb and gkg use literal bounds here instead of Calculations constants.
            if (_units is "ppbv")
            {
                if (Value < 0.0001)
                {
                    IsInvalid = true;
                    Value = 0.0001;
                    return false;
                }

                if (Value > 23021.0)
                {
                    IsInvalid = true;
                    Value = 23021.0;
                    return false;
                }
            }

            if (_units is "grainslb")
            {
                if (Value < 8.360e-25)
                {
                    IsInvalid = true;
                    Value = 8.360e-25;
                    return false;
                }

                if (Value > 1737800.0)
                {
                    IsInvalid = true;
                    Value = 1737800.0;
                    return false;
                }
            }

            if (_units is "lbslb")
            {
                if (Value < Calculations.MinLbsLb)
                {
                    IsInvalid = true;
                    Value = Calculations.MinLbsLb;
                    return false;
                }

                if (Value > Calculations.MaxLbsLb)
                {
                    IsInvalid = true;
                    Value = Calculations.MaxLbsLb;
                    return false;
                }
            }

            if (_units is "gkg")
            {
                if (Value < 0.001)
                {
                    IsInvalid = true;
                    Value = 0.001;
                    return false;
                }

                if (Value > 1000.0)
                {
                    IsInvalid = true;
                    Value = 1000.0;
                    return false;
                }
            }
            
            // Clears any red state left by an earlier clamped attempt.
            IsInvalid = false;
            return true;
        }

        private void OnCancel()
        {
            // Goes back with no parameters, so the caller receives no value; the returned task is
            // not awaited.
            NavigationService.GoBackAsync();
        }

        private void OnAccept()
        {
            // When validation fails, the popup stays open and shows the clamped value.
            if (!Validate())
                return;

            // The key and units code received on navigation are sent back together with the
            // accepted value.
            var navigationParameters = new NavigationParameters
            {
                { "key", _key },
                { "requestType", RequestType.Mcu },
                { "units", _units },
                { "value", Value }
            };

            _ = NavigationService.GoBackAsync(navigationParameters);
        }
    }
}
