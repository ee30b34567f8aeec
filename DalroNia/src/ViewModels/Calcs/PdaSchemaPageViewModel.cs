/*
 * Works out the dewpoint at atmospheric pressure from a line dewpoint and a line pressure entered
 * by touching the drawing. A touch raises RequestValue, which opens the temperature or pressure
 * popup with the current value and unit; the popup's result comes back through OnNavigatedTo as
 * requestType, scale and value. Each result is stored, drawn and flagged as entered, then
 * Calculate converts both inputs to °C and Pa and passes the outcome to the drawing. OnReset sets
 * the units back to the preferences and clears the values and flags. The barometer is enabled on
 * arrival and disabled on leaving.
 */
using DalroNia.Drawing;
using DalroNia.Models;
using DalroNia.Resources;
using DalroNia.Services;
using DalroNia.ViewModels.Base;
using DalroNia.ViewModels.Popups;
using SkiaSharp.Views.Forms;
using System.Windows.Input;
using Xamarin.Forms;
using Prism.Commands;
using Prism.Events;
using Prism.Navigation;

namespace DalroNia.ViewModels.Calcs
{
    /// <summary>
    /// Pressure dewpoint screen: a line dewpoint plus line pressure give the dewpoint at
    /// atmospheric pressure.
    /// </summary>
    public class PdaSchemaPageViewModel : BaseViewModel
    {
        private readonly IPreferencesService _preferencesService;
        /// <summary>
        /// Each value is null until its popup returns, and its entered flag is set at that same
        /// point; OnReset clears both together.
        /// </summary>
        private double? _pressureDewpoint;
        private string _temperatureUnit;
        private bool _pressureDewpointEntered;

        private double? _pressure;
        private string _pressureUnit;
        private bool _pressureEntered;

        private string _helpText;

        /// <summary>
        /// Shows the info text after a reset and the reset hint once a result has been calculated.
        /// </summary>
        public string HelpText
        {
            get { return _helpText; }
            set
            {
                SetProperty(ref _helpText, value);
            }
        }

        public GasHeaderViewModel GasHeaderViewModel { get; }
        public BarometerViewModel BarometerViewModel { get; }

        public ICommand TouchCommand { get; }
        public ICommand PaintCommand { get; }
        public ICommand CalculateCommand { get; }
        public ICommand ResetCommand { get; }

        public IPressureDewpointDrawing Drawing { get; set; }

        public PdaSchemaPageViewModel(
            INavigationService navigationService,
            IPreferencesService preferencesService,
            IDeviceBannerService deviceBannerService,
            IEventAggregator eventAggregator,
            IOrientationService orientationService) : base(
                navigationService,
                deviceBannerService,
                eventAggregator,
                orientationService)
        {
            _preferencesService = preferencesService;
            Title = AppResources.PressureDewpointLabel;
            GasHeaderViewModel = new GasHeaderViewModel(_preferencesService);
            BarometerViewModel = new BarometerViewModel(_preferencesService);

            Drawing = new PressureDewpointDrawing(_preferencesService);
            Drawing.RequestValue += Drawing_RequestValue;
            // The drawing gets the preferred units as defaults, matching the units OnReset gives
            // the popups.
            Drawing.DefaultPressureUnit = _preferencesService.PressureUnit;
            Drawing.DefaultTemperatureUnit = _preferencesService.TemperatureUnit;

            // Must run after Drawing is created, since it calls Drawing.Reset; it also sets the
            // starting units and help text before any binding reads them.
            OnReset();

            TouchCommand = new DelegateCommand<SKTouchEventArgs>(OnTouch);
            PaintCommand = new DelegateCommand<SKPaintSurfaceEventArgs>(OnPaint);
            CalculateCommand = new DelegateCommand(Calculate);
            ResetCommand = new DelegateCommand(OnReset);
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
            // Paired with Disable in OnNavigatingFrom, so the barometer runs only while this page
            // is shown.
            BarometerViewModel.Enable(overridePreferences: false);

            // A popup returns either a dewpoint or a pressure; the result is calculated only once
            // both have been entered.
            if (parameters.ContainsKey("requestType") && (RequestType)parameters["requestType"] == RequestType.Temperature)
            {
                // "scale" and "value" must both be present with these types, or the casts throw.
                _temperatureUnit = (string)parameters["scale"];
                _pressureDewpoint = (double)parameters["value"];

                Drawing.SetDewpoint(_temperatureUnit, _pressureDewpoint.Value);
                _pressureDewpointEntered = true;
                Calculate();
            }

            // This check is separate from the one above, but requestType holds one value, so a
            // single navigation matches only one of them.
            if (parameters.ContainsKey("requestType") && (RequestType)parameters["requestType"] == RequestType.Pressure)
            {
                _pressureUnit = (string)parameters["scale"];
                _pressure = (double)parameters["value"];

                Drawing.SetPressure(_pressureUnit, _pressure.Value);
                _pressureEntered = true;
                Calculate();
            }
        }

        public override void OnNavigatingFrom()
        {
            base.OnNavigatingFrom();
            BarometerViewModel.Disable(overridePreferences: false);
        }

        private void Drawing_RequestValue(object sender, RequestValueArgs e)
        {
            // Any other request type is ignored.
            if (e.RequestType == RequestType.Pressure)
                ShowPressurePopup(e.Id);
            else if (e.RequestType == RequestType.Temperature)
                ShowTemperaturePopup(e.Id);
        }

        private void ShowTemperaturePopup(string id)
        {
            // Sends the current value, which is null before the first entry, and its unit, so the
            // popup can open on them; the Line type marks the value as a line dewpoint.
            var parameters = new NavigationParameters
            {
                { "key", id },
                { "temp", _pressureDewpoint },
                { "scale", _temperatureUnit },
                { "dewpointType", DewpointType.Line }
            };

            NavigationService.NavigateAsync("TemperaturePopup", parameters);
        }

        private void ShowPressurePopup(string id)
        {
            // Sends the current pressure, which is null before the first entry, and its unit, so
            // the popup can open on them.
            var parameters = new NavigationParameters
            {
                { "key", id },
                { "pressure", _pressure },
                { "scale", _pressureUnit },
            };

            NavigationService.NavigateAsync("PressurePopup", parameters);
        }

        private void OnTouch(SKTouchEventArgs args)
        {
            Drawing.OnTouch(args);
        }

        private void OnPaint(SKPaintSurfaceEventArgs args)
        {
            Drawing.OnPaint(args);
        }

        public void OnReset()
        {
            // Units chosen in a popup last only until the next reset, which sets them back to the
            // preferences.
            _temperatureUnit = _preferencesService.TemperatureUnit;
            _pressureUnit = _preferencesService.PressureUnit;
            _pressureDewpoint = null;
            _pressure = null;

            _pressureDewpointEntered = false;
            _pressureEntered = false;

            HelpText = AppResources.PdaSchemaInfo;

            Drawing.Reset();
        }

        private void Calculate()
        {
            // The entered flags and the values are both checked, so the calculation never runs on
            // a half-filled pair.
            if (!_pressureDewpointEntered || !_pressureEntered || !_pressureDewpoint.HasValue || !_pressure.HasValue)
                return;

            // Both inputs are converted from the units the popups returned, so the calculation
            // always works in °C and Pa.
            var tC = Conversions.ToCelsius(_pressureDewpoint.Value, _temperatureUnit);
            var pPa = Conversions.ToPascals(_pressure.Value, _pressureUnit);
            // The gas is read from the preferences on each calculation, so a changed gas is used
            // the next time either value is entered.
            var mw = Collections.MolecularWeights[_preferencesService.Gas];

            // The barometer's atmospheric pressure is the pressure the line dewpoint is converted
            // to.
            var values = Calculations.GetAtmosphericDewPointFromLinePressure(tC, _preferencesService.NaturalGas, pPa, BarometerViewModel.AtmosphericPressure, mw);

            var tCAtmosphericDewpoint = values.DewPointAtAtmospheric;
            var tFAtmosphericDewpoint = Conversions.CelsiusToFahrenheit(values.DewPointAtAtmospheric);

            // The drawing is given the atmospheric dewpoint in the user's chosen temperature unit.
            Drawing.SetPressureDewpoint(values.PpmVolume, _temperatureUnit == "degc" ? tCAtmosphericDewpoint : tFAtmosphericDewpoint, _temperatureUnit);

            // Switches the help to the reset hint, which stays until OnReset restores the info
            // text.
            HelpText = AppResources.SchemaResetLabel;
        }
    }
}
