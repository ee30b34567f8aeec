/*
 * Drives the atmospheric dewpoint schema page. Taps on the drawing raise RequestValue, which opens
 * a temperature or pressure popup through navigation. Values come back as navigation parameters
 * (requestType, scale, value), which OnNavigatedTo stores and pushes into the drawing. Once both a
 * dewpoint and a pressure are present, Calculate converts them to Celsius and pascals and combines
 * them with the gas preferences and the barometer reading. It then hands the ppm volume and the
 * atmospheric dewpoint back to the drawing. OnReset clears both inputs, and the device barometer
 * runs only while the page is shown.
 */
using System.Windows.Input;
using Prism.Commands;
using Prism.Common;
using Prism.Events;
using Prism.Navigation;
using DalroNia.Drawing;
using DalroNia.Models;
using DalroNia.Resources;
using DalroNia.Services;
using DalroNia.ViewModels.Base;
using DalroNia.ViewModels.Popups;
using SkiaSharp.Views.Forms;

namespace DalroNia.ViewModels.Calcs
{
    public class AdpSchemaPageViewModel : BaseViewModel
    {
        private readonly IPreferencesService _preferencesService;
        /// <summary>
        /// Entered dewpoint, expressed in _temperatureUnit; null until a value arrives and again
        /// after OnReset.
        /// </summary>
        private double? _pressureDewpoint;
        private string _temperatureUnit;
        /// <summary>
        /// Calculate needs both this flag and a non-null value, so a cleared value and a flag are
        /// checked separately.
        /// </summary>
        private bool _pressureDewpointEntered;
        private double? _pressure;
        private string _pressureUnit;
        private bool _pressureEntered;
        private string _helpText;

        public GasHeaderViewModel GasHeaderViewModel { get; }

        public BarometerViewModel BarometerViewModel { get; }

        public string HelpText
        {
            get => _helpText;
            set => SetProperty(ref _helpText, value);
        }


        public AdpSchemaPageViewModel(
            INavigationService navigationService,
            IPreferencesService preferencesService,
            IDeviceBannerService deviceBannerService,
            IEventAggregator eventAggregator,
            IOrientationService orientationService
            )
            : base(navigationService, deviceBannerService, eventAggregator, orientationService)
        {
            _preferencesService = preferencesService;

            Title = AppResources.AtmosphericDewpointLabel;
            GasHeaderViewModel = new GasHeaderViewModel(_preferencesService);
            BarometerViewModel = new BarometerViewModel(_preferencesService);

            // The drawing must exist before OnReset runs, because OnReset calls Drawing.Reset.
            Drawing = new AtmosphericDewpointDrawing(_preferencesService);
            Drawing.RequestValue += Drawing_RequestValue;
            Drawing.DefaultPressureUnit = _preferencesService.PressureUnit;
            Drawing.DefaultTemperatureUnit = _preferencesService.TemperatureUnit;
            // Sets the units from preferences and the initial help text, and clears any previous
            // inputs.
            OnReset();

            TouchCommand = new DelegateCommand<SKTouchEventArgs>(OnTouch);
            PaintCommand = new DelegateCommand<SKPaintSurfaceEventArgs>(OnPaint);
            CalculateCommand = new DelegateCommand(Calculate);
            ResetCommand = new DelegateCommand(OnReset);
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
            // Enable does nothing and returns false when the device barometer preference is off,
            // so AtmosphericPressure may stay null.
            BarometerViewModel.Enable();

            // A temperature result needs "scale" as a string and "value" as a double; the casts
            // throw if either is missing or of another type.
            if(parameters.ContainsKey("requestType") &&
               (RequestType)parameters["requestType"] == RequestType.Temperature)
            {
                _temperatureUnit = (string)parameters["scale"];
                _pressureDewpoint = (double)parameters["value"];
                Drawing.SetDewpoint(_temperatureUnit, _pressureDewpoint.Value);
                _pressureDewpointEntered = true;
                // This returns early unless a pressure has also been entered, so a first value
                // alone only updates the drawing.
                Calculate();
            }

            // Both branches test requestType independently, so a single navigation with one
            // requestType runs at most one of them.
            if(!parameters.ContainsKey("requestType") ||
               (RequestType)parameters["requestType"] != RequestType.Pressure)
                return;
            _pressureUnit = (string)parameters["scale"];
            _pressure = (double)parameters["value"];
            Drawing.SetPressure(_pressureUnit, _pressure.Value);
            _pressureEntered = true;
            Calculate();
        }

        public override void OnNavigatingFrom()
        {
            base.OnNavigatingFrom();
            BarometerViewModel.Disable();
        }

        private void Drawing_RequestValue(object sender, RequestValueArgs e)
        {
            if(e.RequestType == RequestType.Pressure)
                ShowPressurePopup(e.Id);
            else
            {
                // Request types other than pressure and temperature are ignored.
                if(e.RequestType != RequestType.Temperature)
                    return;
                ShowTemperaturePopup(e.Id);
            }
        }

        private void ShowTemperaturePopup(string id)
        {
            // The current dewpoint (possibly null) and its scale let the popup prefill; "key"
            // carries the drawing's id through the round trip.
            NavigationParameters navigationParameters = new NavigationParameters
            {
                {
                    "key",
                    id
                },
                {
                    "temp",
                    _pressureDewpoint
                },
                {
                    "scale",
                    _temperatureUnit
                },
                {
                    "dewpointType",
                    DewpointType.Atmospheric
                }
            };
            // The call is not awaited, and the chosen value comes back later through
            // OnNavigatedTo.
            NavigationService.NavigateAsync("TemperaturePopup", navigationParameters);
        }

        private void ShowPressurePopup(string id)
        {
            var navigationParameters = new NavigationParameters
            {
                {
                    "key",
                    id
                },
                {
                    "pressure",
                    _pressure
                },
                {
                    "scale",
                    _pressureUnit
                }
            };
            NavigationService.NavigateAsync("PressurePopup", navigationParameters);
        }


        private void OnTouch(SKTouchEventArgs args)
        {
            Drawing.OnTouch(args);
        }

        private void OnPaint(SKPaintSurfaceEventArgs args)
        {
            Drawing.OnPaint(args);
        }

        public ICommand TouchCommand { get; }

        public ICommand PaintCommand { get; }

        public ICommand CalculateCommand { get; }

        public ICommand ResetCommand { get; }

        public IAtmosphericDewpointDrawing Drawing { get; set; }


        /// <summary>
        /// Units fall back to the current preferences, so units chosen in earlier popups are
        /// discarded.
        /// </summary>
        public void OnReset()
        {
            _temperatureUnit = _preferencesService.TemperatureUnit;
            _pressureUnit = _preferencesService.PressureUnit;
            _pressureDewpoint = null;
            _pressure = null;
            _pressureDewpointEntered = false;
            _pressureEntered = false;
            HelpText = AppResources.AdpSchemaInfo;
            Drawing.Reset();
        }

        private void Calculate()
        {
            // Returns without changing the drawing until both inputs have been entered and hold
            // values.
            if(!_pressureDewpointEntered || !_pressureEntered || !_pressureDewpoint.HasValue || !_pressure.HasValue)
                return;
            var molecularWeight = Collections.MolecularWeights[_preferencesService.Gas];
            var celsius = Conversions.ToCelsius(_pressureDewpoint.Value, _temperatureUnit);
            var pascals = Conversions.ToPascals(_pressure.Value, _pressureUnit);
            // AtmosphericPressure is in pascals when the barometer has reported, otherwise null.
            var adpToAtm = Calculations.GetPressureDewPointFromAtmosphericValue(celsius, _preferencesService.NaturalGas, pascals, BarometerViewModel.AtmosphericPressure, molecularWeight);
            var fahrenheit = Conversions.CelsiusToFahrenheit(adpToAtm.DewPointAtAtmospheric);
            // The result is shown in the user's scale: with "degc" the Celsius value is passed,
            // and with any other unit it is converted, so 0 °C becomes 32.
            Drawing.SetAtmosphericDewpoint(adpToAtm.PpmVolume, _temperatureUnit == "degc" ? adpToAtm.DewPointAtAtmospheric : fahrenheit, _temperatureUnit);
            // After a result, the help text switches from the schema instructions to the reset
            // hint.
            HelpText = AppResources.SchemaResetLabel;
        }
    }
}
