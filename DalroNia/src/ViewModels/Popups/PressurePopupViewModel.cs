/*
 * Backs a popup that edits a pressure and its unit and returns both to the calling page.
 * OnNavigatedTo loads the key, the starting pressure and the unit in that order, and only then
 * sets _isLoaded, so the first unit selection does not convert the incoming value. After loading,
 * choosing another unit converts the shown pressure through pascals. Accept checks the pressure
 * against the dew-point pressure range in pascals; when it is outside that range, it clamps and
 * flags the value and keeps the popup open.
 */
using Prism.Commands;
using Prism.Navigation;
using DalroNia.Drawing;
using DalroNia.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;

namespace DalroNia.ViewModels.Popups
{
    public class PressurePopupViewModel : ViewModelBase
    {
        /// <summary>
        /// False until OnNavigatedTo finishes; it controls whether SelectedPressureUnit converts
        /// the value.
        /// </summary>
        bool _isLoaded;
        double? _pressure;
        bool _isInvalid;
        Calcs.PressureUnitViewModel _selectedPressureUnit;

        string _key;
        bool _isNegative;

        public ICommand PlusMinusCommand { get; }
        public ICommand CancelCommand { get; }
        public ICommand AcceptCommand { get; }

        public Color DisplayTextColor => IsInvalid ? Color.Red : Color.Black;
        
        public Color PlusMinusColor => _isNegative ? Color.Red : Color.White;
        
        public double? Pressure
        {
            get => _pressure;
            set
            {
                // Null is ignored, so a missing starting pressure, or a toggle on an empty value,
                // leaves the current pressure as it is.
                if (value == null) return;

                if (_pressure != null && Math.Abs(_pressure.Value - value.Value) < double.Epsilon)
                    return;

                _pressure = value;
                RaisePropertyChanged(nameof(PressureText));
            }
        }

        public string PressureText
        {
            // A null pressure gives an empty string, because Nullable ToString returns empty when
            // there is no value.
            get => _pressure.ToString();
            set
            {
                if (double.TryParse(value, out var result))
                {
                    if (_isNegative && result > 0.0)
                        result *= -1.0;

                    Pressure = result;
                }
            }
        }

        public Calcs.PressureUnitViewModel SelectedPressureUnit
        {
            get => _selectedPressureUnit;
            set
            {
                if (_selectedPressureUnit == value) return;

                // Conversion needs both the old and the new unit. The old Id is used to reach
                // pascals before _selectedPressureUnit is replaced, so this order matters.
                if (_isLoaded && value != null && _selectedPressureUnit != null)
                {
                    if (Pressure != null)
                    {
                        var pa = Conversions.ToPascals(Pressure.Value, _selectedPressureUnit.Id);
                        Pressure = Conversions.FromPascals(pa, value.Id);
                    }
                }

                _selectedPressureUnit = value;
                RaisePropertyChanged(nameof(SelectedPressureUnit));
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
        /// Built once per instance. OnNavigatedTo falls back to the first entry, which needs the
        /// list to be non-empty.
        /// </summary>
        public List<Calcs.PressureUnitViewModel> PressureUnits { get; } = Collections.GetPressureUnits();

        public PressurePopupViewModel(INavigationService navigationService)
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
            Pressure = (double?)parameters["pressure"];
            // An unknown or missing scale id selects the first listed unit.
            SelectedPressureUnit = PressureUnits.FirstOrDefault(pu => pu.Id == (string)parameters["scale"]) ?? PressureUnits.First();
            _isLoaded = true;
        }

        private void TogglePlusMinus()
        {
            _isNegative = !_isNegative;
            // A null pressure stays null here, and the Pressure setter ignores null, so only the
            // sign state and colour change.
            Pressure *= -1.0;
            RaisePropertyChanged(nameof(PlusMinusColor));
        }

        private bool ValidatePressureDewPoint()
        {
            if (Pressure is null)
                return false;

            // The bounds are in pascals, so the entry is converted from the selected unit first.
            var pascals = Conversions.ToPascals(Pressure.Value, SelectedPressureUnit.Id);

            if (pascals < Calculations.DewPointAtmospheric_MinPressure)
            {
                IsInvalid = true;
                // Ceiling of the bound in the selected unit keeps the clamped number at or above
                // the minimum; Floor does the same for the maximum.
                Pressure = Math.Ceiling(Conversions.FromPascals(Calculations.DewPointAtmospheric_MinPressure, SelectedPressureUnit.Id));
                return false;
            }

            if (pascals > Calculations.DewPointAtmospheric_MaxPressure)
            {
                IsInvalid = true;
                Pressure = Math.Floor(Conversions.FromPascals(Calculations.DewPointAtmospheric_MaxPressure, SelectedPressureUnit.Id));
                return false;
            }

            // Clears any red state left by an earlier clamped attempt.
            IsInvalid = false;
            return true;
        }

        private void OnCancel()
        {
            NavigationService.GoBackAsync();
        }

        private void OnAccept()
        {
            if (!ValidatePressureDewPoint())
                return;

            // The unit id is returned under "scale", and the pressure is sent in that unit, not in
            // pascals.
            var navigationParameters = new NavigationParameters
            {
                { "key", _key },
                { "requestType", RequestType.Pressure },
                { "scale", SelectedPressureUnit.Id },
                { "value", Pressure },
            };

            _ = NavigationService.GoBackAsync(navigationParameters);
        }
    }
}
