/*
 * Collects a dew-point temperature and its scale and returns both to the calling page.
 * OnNavigatedTo reads the key, dew-point type, starting temperature and scale, and raises
 * _isLoaded only after the unit is set, so that first unit assignment does not convert. After
 * that, picking the other unit converts the shown value between °C and °F, and the sign toggle
 * flips both the stored value and how later typed digits are read. On accept, the value is checked
 * on the Celsius scale against limits chosen by the dew-point type. An out-of-range value is
 * replaced by the nearest limit and shown in red, and only an in-range value is sent back with
 * requestType Temperature.
 */
using Prism.Commands;
using Prism.Navigation;
using DalroNia.Drawing;
using DalroNia.Models;
using System;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;

namespace DalroNia.ViewModels.Popups
{
    /// <summary>
    /// Popup for a dew-point temperature in °C or °F; the allowed range depends on the dew-point
    /// type passed in.
    /// </summary>
    public class TemperaturePopupViewModel : ViewModelBase
    {
        /// <summary>
        /// False until OnNavigatedTo finishes; while it is false, a unit change only records the
        /// unit.
        /// </summary>
        bool _isLoaded;
        double? _temperature;
        bool _isInvalid;
        Calcs.TemperatureUnitViewModel _selectedTemperatureUnit;
        /// <summary>
        /// Decides which of the two Celsius ranges ValidatePressureDewPoint applies.
        /// </summary>
        DewpointType _dewpointType;

        string _key;
        /// <summary>
        /// Changes how later typed text is read. TogglePlusMinus negates a value that is already
        /// stored.
        /// </summary>
        bool _isNegative;

        public ICommand PlusMinusCommand { get; }

        public ICommand CancelCommand { get; }
        public ICommand AcceptCommand { get; }

        public Color DisplayTextColor => IsInvalid ? Color.Red : Color.Black;

        public Color PlusMinusColor => _isNegative ? Color.Red : Color.White;

        public double? Temperature
        {
            get => _temperature;
            set
            {
                // A missing temp parameter therefore leaves the temperature null, and toggling the
                // sign on a null value changes nothing.
                if (value == null)
                    return;

                // Differences below double.Epsilon, in effect only an exact match, are skipped, so
                // the entry text is not rewritten while the user types.
                if (_temperature != null && Math.Abs(_temperature.Value - value.Value) < double.Epsilon)
                    return;

                _temperature = value;
                // Only the text property is notified; Temperature itself raises no change event.
                RaisePropertyChanged(nameof(TemperatureText));
            }
        }

        public string TemperatureText
        {
            get => _temperature?.ToString();
            set
            {
                // Text that does not parse, such as an empty entry or a lone minus, leaves the
                // stored temperature unchanged.
                if (double.TryParse(value, out var result))
                {
                    // With the toggle on, typing 15 stores -15, while typing -15 is kept as is,
                    // since only positive results are flipped.
                    if (_isNegative && result > 0.0)
                        result *= -1.0;

                    Temperature = result;
                }
            }
        }

        public Calcs.TemperatureUnitViewModel SelectedTemperatureUnit
        {
            get => _selectedTemperatureUnit;
            set
            {
                // Reselecting the same unit object returns early, so the value is not converted a
                // second time.
                if (_selectedTemperatureUnit == value) return;
                // Setting the unit during load, or from or to null, stores the unit without
                // touching the temperature.
                if (_isLoaded && value != null && _selectedTemperatureUnit != null)
                {
                    if (Temperature != null)
                    {
                        // Any unit other than degf is treated as Celsius, so the old value is
                        // assumed to be in the other scale.
                        var result = value.Id == "degf" ? Conversions.CelsiusToFahrenheit(Temperature.Value) : Conversions.FahrenheitToCelsius(Temperature.Value);
                        // Rounded to three places so repeated unit switches do not show long
                        // fractions.
                        Temperature = Math.Round(result, 3);
                    }
                }

                // The conversion above needs only the new id, because it assumes the old value was
                // in the other scale.
                _selectedTemperatureUnit = value;
                RaisePropertyChanged(nameof(SelectedTemperatureUnit));
            }
         }

        public bool IsInvalid
        {
            get => _isInvalid;
            set
            {
                SetProperty(ref _isInvalid, value);
                RaisePropertyChanged(nameof(DisplayTextColor));
            }
        }

        /// <summary>
        /// Built per instance. The fallback in OnNavigatedTo calls First, which throws if this list
        /// is empty.
        /// </summary>
        public System.Collections.Generic.List<Calcs.TemperatureUnitViewModel> TemperatureUnits { get; } = Collections.GetTemperatureUnits();

        public TemperaturePopupViewModel(INavigationService navigationService)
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
            // The unboxing cast throws if the parameter is missing.
            _dewpointType = (DewpointType)parameters["dewpointType"];
            // If temp is missing, the temperature stays null, and accept then fails without any
            // red highlight.
            Temperature = (double?)parameters["temp"];
            // An unknown or missing scale falls back to the first listed unit.
            SelectedTemperatureUnit = TemperatureUnits.FirstOrDefault(pu => pu.Id == (string)parameters["scale"]) ?? TemperatureUnits.First();
            // Set last, so the unit assignment above does not convert the incoming temperature.
            _isLoaded = true;
        }

        private void TogglePlusMinus()
        {
            // The flag and the value flip together: 12.5 becomes -12.5, and the next typed digits
            // are read as negative.
            _isNegative = !_isNegative;
            Temperature *= -1.0;
            RaisePropertyChanged(nameof(PlusMinusColor));
        }

        private bool ValidatePressureDewPoint()
        {
            if (Temperature is null)
                return false;

            // For degf, 32 gives 0 °C, and that Celsius value is what the range checks below
            // compare.
            var celsius = Conversions.ToCelsius(Temperature.Value, SelectedTemperatureUnit.Id);

            // Atmospheric dew points are limited to -120 to 20 °C; every other type allows -200 to
            // 200 °C.
            if (_dewpointType == DewpointType.Atmospheric)
            {
                if (celsius < Calculations.DewPointAtmospheric_MinTemperature)
                {
                    IsInvalid = true;
                    // Ceiling and floor keep the clamped limit inside the range after conversion;
                    // for degf, 20 °C gives 68 °F.
                    Temperature = Math.Ceiling(Conversions.FromCelsius(Calculations.DewPointAtmospheric_MinTemperature, SelectedTemperatureUnit.Id));
                    // Returning here leaves the popup open with the limit in red. A second accept
                    // then passes, because the clamped value lies inside the range.
                    return false;
                }

                if (celsius > Calculations.DewPointAtmospheric_MaxTemperature)
                {
                    IsInvalid = true;
                    Temperature = Math.Floor(Conversions.FromCelsius(Calculations.DewPointAtmospheric_MaxTemperature, SelectedTemperatureUnit.Id));
                    return false;
                }
            }
            else
            {
                // The wider at-line limits use the same clamp pattern. For degf, -200 °C converts
                // to about -328 °F and 200 °C to about 392 °F.
                if (celsius < Calculations.DewPointAtLine_MinTemperature)
                {
                    IsInvalid = true;
                    Temperature = Math.Ceiling(Conversions.FromCelsius(Calculations.DewPointAtLine_MinTemperature, SelectedTemperatureUnit.Id));
                    return false;
                }

                if (celsius > Calculations.DewPointAtLine_MaxTemperature)
                {
                    IsInvalid = true;
                    Temperature = Math.Floor(Conversions.FromCelsius(Calculations.DewPointAtLine_MaxTemperature, SelectedTemperatureUnit.Id));
                    return false;
                }
            }

            // Clears the red state left by an earlier clamp once the value is in range.
            IsInvalid = false;
            return true;
        }

        private void OnCancel()
        {
            // Goes back without parameters, so nothing is returned to the caller.
            NavigationService.GoBackAsync();
        }

        private void OnAccept()
        {
            if (!ValidatePressureDewPoint())
                return;

            // The value is sent in the unit shown, and that unit id is sent under scale.
            var navigationParameters = new NavigationParameters
            {
                { "key", _key },
                { "requestType", RequestType.Temperature },
                { "scale", SelectedTemperatureUnit.Id },
                { "value", Temperature },
            };

            _ = NavigationService.GoBackAsync(navigationParameters);
        }
    }
}
