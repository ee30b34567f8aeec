/*
 * Moisture calculator page that turns one entered value into a full set of equivalent moisture
 * readings. The readings are shown both on a touchable dial drawing and as a list of twelve
 * results. The entered value, units, gas and ambient temperature come back through navigation
 * parameters. They are stored in _lastCalcParameters so that a later gas or ambient change
 * recalculates from the same input. Calculate pushes results to the drawing and to the list and
 * turns on reset mode. OnReset clears the gas and ambient and shows placeholder text. The selected
 * tab switches between the dial and the list.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Prism.Commands;
using Prism.Events;
using Prism.Navigation;
using DalroNia.Drawing;
using DalroNia.Models;
using DalroNia.Resources;
using DalroNia.Services;
using DalroNia.ViewModels.Base;
using SkiaSharp.Views.Forms;

namespace DalroNia.ViewModels.Calcs
{
    public class McuSchemaPageViewModel : BaseViewModel
    {
        /// <summary>
        /// True once a calculation has run; it also gates list taps in OnResultTapped.
        /// </summary>
        private bool _isResetVisible;
        private int _selectedTabIndex;
        private string _gasName;
        private double? _ambientTemperature;
        /// <summary>
        /// Last input, reused when only the gas or the ambient temperature changes.
        /// </summary>
        private CalcParameters _lastCalcParameters;
        private string _helpText;

        private readonly IPreferencesService _preferencesService;

        /// <summary>
        /// The reset hint is chosen by tab (0 is the schema, otherwise the list); before any
        /// calculation the general info text is shown.
        /// </summary>
        public string HelpText => IsResetVisible ? (SelectedTabIndex == 0 ? AppResources.SchemaResetLabel : AppResources.ListResetLabel) : AppResources.McuSchemaInfo;

        public bool IsDialVisible => _selectedTabIndex == 0;
        public bool IsListVisible => _selectedTabIndex == 1;

        public List<ResultViewModel> Results { get; } = new List<ResultViewModel>();

        public int SelectedTabIndex
        {
            get { return _selectedTabIndex; }
            set
            {
                if (_selectedTabIndex != value)
                {
                    _selectedTabIndex = value;
                    RaisePropertyChanged(nameof(IsDialVisible));
                    RaisePropertyChanged(nameof(IsListVisible));
                    RaisePropertyChanged(nameof(HelpText));
                    // The properties that depend on the tab are raised here, because they are
                    // computed and have no setters of their own.
                    RaisePropertyChanged(nameof(ViewResults));
                }
            }
        }

        public GasHeaderViewModel GasHeaderViewModel { get; }
        public BarometerViewModel BarometerViewModel { get; }

        public bool IsResetVisible
        {
            get { return _isResetVisible; }
            set
            {
                SetProperty(ref _isResetVisible, value);
                // HelpText depends on this flag, so it is raised even when SetProperty found no
                // change.
                RaisePropertyChanged(nameof(HelpText));
            }
        }

        /// <summary>
        /// Null while the dial tab is shown, so the list has nothing bound until tab 1 is selected.
        /// </summary>
        public List<ResultViewModel> ViewResults => IsListVisible ? Results : null;

        public ICommand TouchCommand { get; }
        public ICommand PaintCommand { get; }
        public ICommand ResetCommand { get; }

        public IMoistureEquivalentDrawing Drawing { get; set; }

        public McuSchemaPageViewModel(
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
            GasHeaderViewModel = new GasHeaderViewModel(_preferencesService);
            BarometerViewModel = new BarometerViewModel(_preferencesService);

            Title = AppResources.McuCalcPageTitle;

            // The drawing must exist before OnReset, which resets it and builds the list.
            Drawing = new MoistureEquivalentDrawing();
            Drawing.RequestValue += Drawing_RequestValue;

            // The first LoadList call, made with null values, creates all twelve entries showing
            // "?".
            OnReset();

            TouchCommand = new DelegateCommand<SKTouchEventArgs>(OnTouch);
            PaintCommand = new DelegateCommand<SKPaintSurfaceEventArgs>(OnPaint);
            ResetCommand = new DelegateCommand(OnReset);
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
            // Enabled here and disabled in OnNavigatingFrom, so the barometer runs only while this
            // page is shown.
            BarometerViewModel.Enable(overridePreferences: false);

            // Parameters with any other request type leave the page unchanged.
            if (parameters.ContainsKey("requestType") && (RequestType)parameters["requestType"] == RequestType.Mcu)
            {
                // Molecular weight defaults to the saved preference; a gas returned from a popup
                // overrides it below.
                var mw = Collections.MolecularWeights[_preferencesService.Gas];

                // Gas Type was returned
                if (parameters.ContainsKey("gas") && _lastCalcParameters != null)
                {
                    // Gas path: the gas key selects both the molecular weight and the display
                    // name. The path returns before the ambient temperature is reloaded from
                    // preferences.
                    var gas = (string)parameters["gas"];
                    mw = Collections.MolecularWeights[gas];
                    _gasName = Collections.GasTypeLookup[gas];

                    _lastCalcParameters.MolecularWeight = mw;
                    Calculate(_lastCalcParameters);
                    return;
                }

                // Reloaded from preferences on every non-gas navigation, then overwritten if an
                // ambient value came back.
                _ambientTemperature = _preferencesService.AmbientTemperature;

                // Ambient Temperature was returned
                if (parameters.ContainsKey("ambient") && _lastCalcParameters != null)
                {
                    // The popup returns the ambient in the preferred unit; it is kept in °C.
                    _ambientTemperature = Conversions.ToCelsius((double)parameters["ambient"], _preferencesService.TemperatureUnit);
                    // The stored input is changed in place, so the value, units and gas weight of
                    // the last calculation carry over.
                    _lastCalcParameters.AmbientTemperature = _ambientTemperature.Value;
                    Calculate(_lastCalcParameters);
                    return;
                }

                // Reaching here means a new value was entered, so "units" and "value" must both be
                // present or the casts throw. A new value starts from the saved gas.
                _gasName = Collections.GasTypeLookup[_preferencesService.Gas];
                var units = (string)parameters["units"];
                var value = (double)parameters["value"];

                // A fresh input starts from the saved gas weight and the saved ambient
                // temperature.
                Calculate(new CalcParameters(value, units, mw, _ambientTemperature.Value));
            }
        }

        public override void OnNavigatingFrom()
        {
            base.OnNavigatingFrom();
            BarometerViewModel.Disable(overridePreferences: false);
        }

        private void Calculate(CalcParameters calcParameters)
        {
            // Stored first so a later gas or ambient change recalculates this input.
            _lastCalcParameters = calcParameters;
            // The natural-gas preference and the current barometer pressure are read at
            // calculation time rather than taken from calcParameters.
            var values = Calculations.GetConcentrationCalculations(
                calcParameters.Value,
                _preferencesService.NaturalGas,
                calcParameters.Units,
                calcParameters.MolecularWeight,
                BarometerViewModel.AtmosphericPressure,
                calcParameters.AmbientTemperature);

            Drawing.SetResults(calcParameters.Units, values);

            LoadList(calcParameters.Units, values);

            // Enables the reset hint and the taps on the %rh and ppmw results.
            IsResetVisible = true;
        }

        private void LoadList(string units, DewpointValues values)
        {
            // A null values object (from OnReset) makes every formatted reading fall back to "?".
            var fDewpoint = values == null ? (double?)null : Conversions.CelsiusToFahrenheit(values.DewPointAtAtmospheric);
            // The ambient is kept in °C and shown in the preferred unit.
            var ambientText = (_ambientTemperature == null ? null : Conversions.FormatValue(Conversions.FromCelsius(_ambientTemperature ?? 0, _preferencesService.TemperatureUnit), "degc")) ?? "?";
            var ambientUnits = Collections.UnitCodeLookup[_preferencesService.TemperatureUnit];

            var resultDegC = ((values == null ? null : Conversions.FormatValue(values.DewPointAtAtmospheric, "degc")) ?? "?") + " °C Dewpoint";
            var resultDegF = ((fDewpoint == null ? null : Conversions.FormatValue((double)fDewpoint, "degf")) ?? "?") + " °F Dewpoint";
            var resultPpmV = ((values == null ? null : Conversions.FormatValue(values.PpmVolume, "ppmv")) ?? "?") + " ppm (V)";
            var resultPaSp = ((values == null ? null : Conversions.FormatValue(values.VapourPressure, "pa")) ?? "?") + " Pa Standard Vapour Pressure";
            var resultLbmmscf = ((values == null ? null : Conversions.FormatValue(values.LbsPerMmscf, "lbmmscf")) ?? "?") + " lb/MMSCF";
            var resultAbsHumidity = ((values == null ? null : Conversions.FormatValue(values.AbsHumidity, "mgm3")) ?? "?") + " mg/m³";
            var resultPpbV = ((values == null ? null : Conversions.FormatValue(values.PpbVolume, "ppbv")) ?? "?") + " ppb (V)";
            // The RH reading carries the ambient it refers to, e.g. "… % RH @ 20 °C" when the
            // stored ambient is 20 and the preferred unit is Celsius.
            var resultPercentRh = ((values == null ? null : Conversions.FormatValue(values.PercentRh, "%rh")) ?? "?") + " % RH @ " + ambientText + " " + ambientUnits;
            // The ppm (W) reading names its gas, or "?" before a gas is set.
            var resultPpmW = ((values == null ? null : Conversions.FormatValue(values.PpmWeight, "ppmw")) ?? "?") + " ppm (W) in " + (_gasName ?? "?");
            var resultGrainsLb = ((values == null ? null : Conversions.FormatValue(values.GrainsLb, "grainslb")) ?? "?") + " Grains/lb";
            var resultLbsLb = ((values == null ? null : Conversions.FormatValue(values.LbsLb, "lbslb")) ?? "?") + " lbs/lb";
            var resultGKg = ((values == null ? null : Conversions.FormatValue(values.GKg, "gkg")) ?? "?") + " g/kg";

            // The list is built once and afterwards updated by index, so the order of the Add
            // calls must match the indexes used in the else branch.
            if (Results.Count == 0)
            {
                // Only the %rh and ppmw entries get a tap action, since those readings depend on
                // ambient temperature and gas.
                void OnResultAction(string unitCode) =>
                    OnResultTapped(unitCode);

                Results.Add(new ResultViewModel("degc", resultDegC, null));
                Results.Add(new ResultViewModel("degf", resultDegF, null));
                Results.Add(new ResultViewModel("ppmv", resultPpmV, null));
                Results.Add(new ResultViewModel("pa", resultPaSp, null));
                Results.Add(new ResultViewModel("lbmmscf", resultLbmmscf, null));
                Results.Add(new ResultViewModel("mgm3", resultAbsHumidity, null));
                Results.Add(new ResultViewModel("%rh", resultPercentRh, OnResultAction));
                Results.Add(new ResultViewModel("ppmw", resultPpmW, OnResultAction));
                Results.Add(new ResultViewModel("ppbv", resultPpbV, null));
                Results.Add(new ResultViewModel("grainslb", resultGrainsLb, null));
                Results.Add(new ResultViewModel("gkg", resultGKg, null));
                Results.Add(new ResultViewModel("lbslb", resultLbsLb, null));
                // The early return skips primary marking, which is harmless on the constructor's
                // first call because units is null there.
                return;
            }
            else
            {
                Results[0].Text = resultDegC;
                Results[1].Text = resultDegF;
                Results[2].Text = resultPpmV;
                Results[3].Text = resultPaSp;
                Results[4].Text = resultLbmmscf;
                Results[5].Text = resultAbsHumidity;
                Results[6].Text = resultPercentRh;
                Results[7].Text = resultPpmW;
                Results[8].Text = resultPpbV;
                Results[9].Text = resultGrainsLb;
                Results[10].Text = resultGKg;
                Results[11].Text = resultLbsLb;
            }

            // Exactly one entry is marked primary: the one whose unit code equals the entered
            // units. With units "ppmv", Results[2] is marked and all others are cleared.
            foreach (var result in Results)
                result.IsPrimary = false;

            if (units != null)
            {
                var result = Results.FirstOrDefault(r => r.UnitCode == units);
                if (result != null)
                    result.IsPrimary = true;
            }
        }

        private void Drawing_RequestValue(object sender, RequestValueArgs e)
        {
            var parameters = new NavigationParameters
            {
                {"key", e.Id },
                {"units", e.Units }
            };

            // The popup is picked by unit. The RH and ppm (W) popups collect extra inputs; every
            // other unit uses the general popup.
            switch (e.Units)
            {
                case "ppmw":
                    NavigationService.NavigateAsync("PpmWPopup", parameters);
                    break;

                case "%rh":
                    NavigationService.NavigateAsync("PercentRhPopup", parameters);
                    break;

                default:
                    NavigationService.NavigateAsync("McuPopup", parameters);
                    break;
            }
        }

        private void OnTouch(SKTouchEventArgs args)
        {
            Drawing.OnTouch(args);
        }

        private void OnPaint(SKPaintSurfaceEventArgs args)
        {
            Drawing.OnPaint(args);
        }

        private void OnResultTapped(string unitCode)
        {
            // List taps do nothing until a calculation has produced results.
            if (!IsResetVisible)
                return;

            if (unitCode != "%rh" && unitCode != "ppmw")
                return;

            // List taps go through the same handler as dial requests, so both open the same
            // popups.
            Drawing_RequestValue(this, new RequestValueArgs
            {
                Id = unitCode,
                RequestType = RequestType.Mcu,
                Units = unitCode
            });
        }

        public void OnReset()
        {
            // Clearing these makes the list show "?" for the ambient temperature and the gas name.
            _gasName = null;
            _ambientTemperature = null;

            Drawing.Reset();
            LoadList(null, null);

            IsResetVisible = false;
        }
    }
}
