/*
 * Feeds a live chart from Bluetooth readings while the graph page is shown. Arriving on the page
 * switches to landscape and subscribes to the service's reading events. Leaving unsubscribes,
 * returns to portrait and publishes a close event. Each reading is marshalled to the main thread
 * and converted according to the device's primary unit. Temperature and dew point values are
 * plotted as read, or converted to Celsius. Concentration values are recalculated into the
 * selected unit. The result is appended with a timestamp to a bounded collection.
 */
using Prism.Events;
using Prism.Navigation;
using DalroNia.Events;
using DalroNia.Models;
using DalroNia.Models.Bluetooth;
using DalroNia.Resources;
using DalroNia.Services;
using DalroNia.ViewModels.Base;
using System;
using System.Collections.ObjectModel;

namespace DalroNia.ViewModels.Device
{
    public class GraphPageViewModel : BaseViewModel
    {
        private readonly IBluetoothService _bluetoothService;
        private readonly IPreferencesService _preferencesService;

        private Settings _settings;

        /// <summary>
        /// The series of timestamped chart points. Only the main thread changes it, through
        /// ProcessReadings.
        /// </summary>
        public ObservableCollection<System.Collections.Generic.KeyValuePair<DateTime, double>> GraphData { get; } = new ObservableCollection<System.Collections.Generic.KeyValuePair<DateTime, double>>();

        public GraphPageViewModel(
            INavigationService navigationService,
            IBluetoothService bluetoothService,
            IEventAggregator eventAggregator,
            IPreferencesService preferencesService,
            IDeviceBannerService deviceBannerService,
            IOrientationService orientationService) : base(navigationService, deviceBannerService, eventAggregator, orientationService)
        {
            _bluetoothService = bluetoothService;
            _preferencesService = preferencesService;

            Title = AppResources.GraphPageTitle;

            // Settings are read once, at construction, so a Settings object the service swaps in
            // later is not seen by this page.
            _settings = _bluetoothService.Settings;
        }

        public override void OnNavigatingTo()
        {
            base.OnNavigatingTo();

            _orientationService.Landscape();
            // This pairs with CleanupBluetooth in OnNavigatedFrom. Without that call the service
            // would keep a reference to this page and keep adding points after it has closed.
            InitialiseBluetooth();
        }

        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
            base.OnNavigatedFrom(parameters);

            CleanupBluetooth();
            _orientationService.Portrait();
            _eventAggregator.GetEvent<CloseMasterEvent>().Publish(true);
        }

        private void InitialiseBluetooth()
        {
            _bluetoothService.ReadingsChanged += _bluetoothService_ReadingsChanged;
        }

        private void CleanupBluetooth()
        {
            _bluetoothService.ReadingsChanged -= _bluetoothService_ReadingsChanged;
        }

        private void _bluetoothService_ReadingsChanged(object sender, PollData e)
        {
            // The event may be raised off the UI thread, and GraphData is bound to the chart, so
            // changes are posted to the main thread.
            Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
            {
                ProcessReadings(e);
            });
        }

        private void ProcessReadings(PollData data)
        {
            if (_settings == null || data == null)
            {
                return;
            }

            // Any unit not listed here falls through and the reading is not plotted.
            switch (_settings.Units1)
            {
                case Enums.UNIT_TYPE.CTD:
                case Enums.UNIT_TYPE.FTD:
                    ProcessTemperatureDewPoint(data);
                    break;
                case Enums.UNIT_TYPE.PPMW:
                case Enums.UNIT_TYPE.PPMV:
                case Enums.UNIT_TYPE.LBMMSCF:
                case Enums.UNIT_TYPE.GM3:
                    ProcessConcentration(data);
                    break;
            }
        }

        private void ProcessTemperatureDewPoint(PollData data)
        {
            double value = data.SensorMain;

            // Converts only when the user overrides device units, chose Celsius and the device
            // reports Fahrenheit. In every other case the raw value is plotted.
            if (_preferencesService.OverrideDeviceUnits && _preferencesService.TemperatureUnit == "degc" && _settings.Units1 == Enums.UNIT_TYPE.FTD)
            {
                value = Conversions.FahrenheitToCelsius(value);
            }

            // Trims before adding. The collection grows to 101 points, and after that each new
            // point drops the oldest, so it stays at 101.
            if (GraphData.Count > 100)
            {
                GraphData.RemoveAt(0);
            }

            GraphData.Add(new System.Collections.Generic.KeyValuePair<DateTime, double>(DateTime.Now, value));
        }

        private void ProcessConcentration(PollData data)
        {
            // The unit's enum name, lowercased, is the unit key the calculation expects, e.g. PPMV
            // becomes "ppmv"; GM3 is the "mgm3" key, as on the device page.
            var calcUnit = _settings.Units1 == Enums.UNIT_TYPE.GM3 ? "mgm3" : _settings.Units1.ToString().ToLower();
            // Atmospheric pressure is fixed at 101325 Pa and ambient temperature at 21, regardless of
            // device settings.
            var calculations = Calculations.GetConcentrationCalculations(data.SensorMain, _preferencesService.NaturalGas, calcUnit, Convert.ToDouble(_settings.GasWeight), Calculations.AtmosphericPressure, Calculations.AmbientTemperature);

            // Pick correct conversion value, based on reading type
            var readingUnit = _preferencesService.OverrideDeviceUnits ? _preferencesService.ConcentrationUnit : calcUnit;
            // If the override unit matches none of the keys below, the point is still added, with
            // a value of 0.
            var concValue = 0.0;

            switch (readingUnit)
            {
                case "ppmv":
                    concValue = calculations.PpmVolume;
                    break;
                case "ppmw":
                    concValue = calculations.PpmWeight;
                    break;
                case "mgm3":
                    concValue = calculations.AbsHumidity;
                    break;
                case "lbmmscf":
                    concValue = calculations.LbsPerMmscf;
                    break;
            }

            if (GraphData.Count > 100)
            {
                GraphData.RemoveAt(0);
            }

            GraphData.Add(new System.Collections.Generic.KeyValuePair<DateTime, double>(DateTime.Now, concValue));
        }
    }
}
