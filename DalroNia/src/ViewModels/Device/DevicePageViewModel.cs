/*
 * Drives the device page for a Bluetooth sensor that reports dew-point and moisture readings. It
 * listens to the Bluetooth service's state, reading and report events. It turns each poll into
 * values, units and scale settings for two reading view models, and writes device-details and
 * logged-data reports to external files that are listed in a stored report index. Navigation hooks
 * attach the event handlers on entry and detach them on leave or destroy. A connect event, or a
 * device that is already connected, starts a one-at-a-time initialisation that reads the settings,
 * then the calibration certificate, then starts polling. The settings and calibration fields are
 * shared, and poll processing shows nothing until both are set.
 */
using Prism.Commands;
using Prism.Common;
using Prism.Events;
using Prism.Navigation;
using Prism.Services;
using DalroNia.Common.Reports;
using DalroNia.Events;
using DalroNia.Models;
using DalroNia.Models.Bluetooth;
using static DalroNia.Models.Bluetooth.Enums;
using DalroNia.Reports;
using DalroNia.Resources;
using DalroNia.Services;
using DalroNia.ViewModels.Base;
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Forms;

namespace DalroNia.ViewModels.Device
{
    /// <summary>
    /// Keeps no connection state of its own: the device state, the logging flag and the log buffer
    /// all live in the Bluetooth service, and this class exposes them as bindable properties.
    /// </summary>
    public class DevicePageViewModel : BaseViewModel
    {
        private readonly IBluetoothService _bluetoothService;
        private readonly IPreferencesService _preferencesService;
        private readonly IStorageService _storageService;
        private readonly IFileService _fileService;
        private readonly IPageDialogService _dialogService;

        /// <summary>
        /// Device settings read at connect, or copied from the service when polling already runs;
        /// null until then, and ProcessReadings ignores every poll while it is null.
        /// </summary>
        private Settings _settings;
        /// <summary>
        /// Calibration certificate read after the settings; it supplies the sensor limits and
        /// colour, and like the settings it must be non-null before any reading is shown.
        /// </summary>
        private CalCert _calCert;
        /// <summary>
        /// Result of the device-data read started by StartLogging; reset to null at each start, so
        /// StopLogging saves only when a read has arrived for the current session.
        /// </summary>
        private DeviceDataReportData _reportData;

        public DelegateCommand ShowGraphCommand { get; }
        public DelegateCommand GetDeviceDetailsCommand { get; }
        public DelegateCommand ConnectCommand { get; }
        public DelegateCommand DisconnectCommand { get; }
        public DelegateCommand LogCommand { get; }

        /// <summary>
        /// These computed properties read the service on every get, so the UI sees a change only
        /// when the device-state handler raises their names.
        /// </summary>
        public bool IsConnected => _bluetoothService.DeviceState == DeviceState.Connected;
        public string LoggingLabel => this.IsLogging ? AppResources.StopLoggingLabel : AppResources.StartLoggingLabel;
        public DateTime? LogStartTime { get; set; }

        /// <summary>
        /// True for Disconnected, Disconnecting and any other state that is neither Connected nor
        /// Connecting.
        /// </summary>
        public bool CanConnect
        {
            get => _bluetoothService.DeviceState != DeviceState.Connected && _bluetoothService.DeviceState != DeviceState.Connecting;
        }

        /// <summary>
        /// True for Connected, Connecting and any other state that is neither Disconnected nor
        /// Disconnecting.
        /// </summary>
        public bool CanDisconnect
        {
            get => _bluetoothService.DeviceState != DeviceState.Disconnected && _bluetoothService.DeviceState != DeviceState.Disconnecting;
        }

        /// <summary>
        /// Busy flag for a details request. The setter also re-evaluates GetDeviceDetailsCommand,
        /// whose can-execute test is the negation of this flag, so the command stays disabled until
        /// the read or its failure clears the flag.
        /// </summary>
        public bool GettingDeviceDetails
        {
            get => _gettingDeviceDetails;
            set
            {
                if (_gettingDeviceDetails == value)
                {
                    return;
                }

                _gettingDeviceDetails = value;
                RaisePropertyChanged("GettingDeviceDetails");
                GetDeviceDetailsCommand.RaiseCanExecuteChanged();
            }
        }
        private bool _gettingDeviceDetails;

        /// <summary>
        /// Forwards to the service's flag, so the logging state outlives this view model;
        /// LoggingLabel is raised with IsLogging because the label is derived from it.
        /// </summary>
        public bool IsLogging
        {
            get => _bluetoothService.IsLogging;
            set
            {
                if (_bluetoothService.IsLogging == value)
                {
                    return;
                }

                _bluetoothService.IsLogging = value;
                RaisePropertyChanged("IsLogging");
                RaisePropertyChanged("LoggingLabel");
            }
        }

        /// <summary>
        /// Accumulates every diagnostics message; nothing in this class clears it.
        /// </summary>
        private StringBuilder _debugMessage = new StringBuilder();

        /// <summary>
        /// Not a plain property: each set appends the value as a new line and the getter returns
        /// the whole text, so setting "a" and then "b" yields "a", newline, "b", newline.
        /// </summary>
        public string DebugMessage
        {
            get => _debugMessage.ToString();
            set
            {
                _debugMessage.AppendLine(value);
                RaisePropertyChanged("DebugMessage");
            }
        }

        /// <summary>
        /// Reading1ViewModel is fed from SensorMain under Units1, and Reading2ViewModel from
        /// SensorSub under Units2.
        /// </summary>
        public Reading1ViewModel Reading1ViewModel { get; } = new Reading1ViewModel();
        public Reading2ViewModel Reading2ViewModel { get; } = new Reading2ViewModel();

        public DevicePageViewModel(INavigationService navigationService, IBluetoothService bluetoothService, IEventAggregator eventAggregator, IPreferencesService preferencesService, IStorageService storageService, IFileService fileService, IPageDialogService dialogService, IDeviceBannerService deviceBannerService, IOrientationService orientationService) : base(navigationService, deviceBannerService, eventAggregator, orientationService)
        {
            _bluetoothService = bluetoothService;
            _preferencesService = preferencesService;
            _storageService = storageService;
            _fileService = fileService;
            _dialogService = dialogService;

            // The async lambdas make these commands fire-and-forget; only GetDeviceDetailsCommand
            // has a can-execute check.
            ConnectCommand = new DelegateCommand(async () => await Connect());
            DisconnectCommand = new DelegateCommand(async () => await Disconnect());
            ShowGraphCommand = new DelegateCommand(ShowGraph);
            GetDeviceDetailsCommand = new DelegateCommand(async () => await GetDeviceDetails(), () => !GettingDeviceDetails);
            LogCommand = new DelegateCommand(async () => await Log());

            // Sets the default title and stops both readings, so the page starts empty.
            this.ClearDisplay();
        }

        /// <summary>
        /// Attaches the Bluetooth handlers on each visit. The matching detach in OnNavigatingFrom
        /// and Destroy keeps them from piling up, since adding the same method twice would make it
        /// fire twice.
        /// </summary>
        public override void OnNavigatingTo()
        {
            base.OnNavigatingTo();

            InitialiseBluetooth();

            _eventAggregator.GetEvent<DiagnosticsEvent>().Subscribe(OnDiagnosticsEvent);
        }

        /// <summary>
        /// Runs an action passed as the "action" navigation parameter; an unknown value or a
        /// missing key does nothing.
        /// </summary>
        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            if (parameters.ContainsKey("action"))
            {
                switch ((string)parameters["action"])
                {
                    case "deviceDetails":
                        await GetDeviceDetails();
                        break;
                    case "startLogging":
                        await StartLogging();
                        break;
                    case "stopLogging":
                        await StopLogging();
                        break;
                }
            }
        }

        /// <summary>
        /// Detaches everything attached in OnNavigatingTo, so events that arrive after leaving no
        /// longer reach this view model.
        /// </summary>
        public override void OnNavigatingFrom()
        {
            base.OnNavigatingFrom();
            CleanupBluetooth();

            _eventAggregator.GetEvent<DiagnosticsEvent>().Unsubscribe(OnDiagnosticsEvent);
        }

        /// <summary>
        /// Detaches again; removing a handler or a subscription that is no longer attached has no
        /// effect, so running this after OnNavigatingFrom does no harm.
        /// </summary>
        public override void Destroy()
        {
            base.Destroy();
            CleanupBluetooth();

            _eventAggregator.GetEvent<DiagnosticsEvent>().Unsubscribe(OnDiagnosticsEvent);
        }

        private void OnDiagnosticsEvent(string message)
        {
            // Messages arrive on the Bluetooth threads, while the UI thread reads the text, so the
            // append runs on the UI thread.
            Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
            {
                this.DebugMessage = message;
            });
        }

        /// <summary>
        /// Subscribing before the state check means a Connected event that arrives now still
        /// reaches OnConnected; if both paths fire, the _isInitialising guard lets only one of them
        /// run.
        /// </summary>
        private void InitialiseBluetooth()
        {
            // subscribe to bluetooth events
            _bluetoothService.AdapterStateChanged += _bluetoothService_AdapterStateChanged;
            _bluetoothService.DeviceStateChanged += _bluetoothService_DeviceStateChanged;
            _bluetoothService.ReadingsChanged += _bluetoothService_ReadingsChanged;
            _bluetoothService.DeviceDetailsRead += _bluetoothService_DeviceDetailsRead;
            _bluetoothService.DeviceDetailsFailed += _bluetoothService_DeviceDetailsFailed;
            _bluetoothService.DeviceDataRead += _bluetoothService_DeviceDataRead;
            _bluetoothService.DeviceDataFailed += _bluetoothService_DeviceDataFailed;

            // if already connected, initialise the device
            if (_bluetoothService.DeviceState == DeviceState.Connected)
            {
                OnConnected();
            }
        }

        private void CleanupBluetooth()
        {
            // unsubscribe from bluetooth events
            _bluetoothService.AdapterStateChanged -= _bluetoothService_AdapterStateChanged;
            _bluetoothService.DeviceStateChanged -= _bluetoothService_DeviceStateChanged;
            _bluetoothService.ReadingsChanged -= _bluetoothService_ReadingsChanged;
            _bluetoothService.DeviceDetailsRead -= _bluetoothService_DeviceDetailsRead;
            _bluetoothService.DeviceDetailsFailed -= _bluetoothService_DeviceDetailsFailed;
            _bluetoothService.DeviceDataRead -= _bluetoothService_DeviceDataRead;
            _bluetoothService.DeviceDataFailed -= _bluetoothService_DeviceDataFailed;
        }

        private void _bluetoothService_AdapterStateChanged(object sender, AdapterState e)
        {

        }

        /// <summary>
        /// Raises the three state-derived properties so that bindings read them again; a Connected
        /// state also starts device initialisation.
        /// </summary>
        private void _bluetoothService_DeviceStateChanged(object sender, DeviceState e)
        {
            this.RaisePropertyChanged("CanConnect");
            this.RaisePropertyChanged("CanDisconnect");
            this.RaisePropertyChanged("IsConnected");

            if (e == DeviceState.Connected)
            {
                OnConnected();
            }
        }

        /// <summary>
        /// Polls arrive on Bluetooth threads; processing runs on the UI thread because it sets
        /// bound reading properties.
        /// </summary>
        private void _bluetoothService_ReadingsChanged(object sender, PollData e)
        {
            Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
            {
                ProcessReadings(e);
            });
        }

        /// <summary>
        /// Clears the busy flag at once, then writes the report on the thread pool as a text file
        /// and a JSON file that share one name stem. Only the text file's full path is added to the
        /// stored report list.
        /// </summary>
        private void _bluetoothService_DeviceDetailsRead(object sender, DeviceDetailsReportData e)
        {
            this.GettingDeviceDetails = false;

            Task.Run(async () =>
            {
                bool success = false;

                try
                {
                    // The stem is the formatted serial number and the UTC time, so serial "0042"
                    // read at 14:03:05 gives "0042_<yyyyMMdd>_140305.txt".
                    string fileName = $"{e.DeviceInfo.FormattedSerialNumber()}_{DateTime.UtcNow.ToString("yyyyMMdd_HHmmss")}.txt";
                    // The JSON copy reuses the same stem, so the two files pair up by name.
                    string jsonName = fileName.Replace(".txt", ".json");

                    string filePath;
                    using (var stream = _fileService.GetExternalFileStream(fileName))
                    {
                        filePath = stream.Name;
                        await DeviceDetailsReport.WriteDeviceInfoAsync(stream, e);
                    }

                    using (var stream = _fileService.GetExternalFileStream(jsonName))
                    {
                        await DeviceDetailsReport.WriteDeviceInfoJsonAsync(stream, e);
                    }

                    // Load returns the given empty list when nothing is stored, so the first
                    // report starts a new list; the whole list is saved back after the append.
                    var reports = await _storageService.Load(Models.Report.ReportsKey, new List<Models.Report>());

                    reports.Add(new Models.Report
                    {
                        Date = DateTime.UtcNow,
                        DeviceName = e.DeviceInfo.FormattedSerialNumber(),
                        FileName = filePath,
                        ReportType = Models.ReportType.DeviceDetails
                    });

                    await _storageService.Save(Models.Report.ReportsKey, reports);

                    success = true;
                }
                catch (Exception)
                {
                    // Any failure while writing either file or the index ends here and only
                    // chooses which alert is shown; the exception itself is not kept.
                    success = false;
                }

                // Alerts must run on the UI thread, and this code runs on the thread pool.
                Xamarin.Forms.Device.BeginInvokeOnMainThread(async () =>
                {
                    if (success)
                    {
                        await _dialogService.DisplayAlertAsync(string.Empty, AppResources.DeviceDetailsReportSuccess, AppResources.OkLabel);
                    }
                    else
                    {
                        await _dialogService.DisplayAlertAsync(string.Empty, AppResources.DeviceDetailsReportFailed, AppResources.OkLabel);
                    }
                });
            });
        }

        /// <summary>
        /// Here the busy flag is cleared on the UI thread together with the failure alert, while
        /// the success path clears it on the thread that raised the event.
        /// </summary>
        private void _bluetoothService_DeviceDetailsFailed(object sender, EventArgs e)
        {
            Xamarin.Forms.Device.BeginInvokeOnMainThread(async () =>
            {
                this.GettingDeviceDetails = false;
                await _dialogService.DisplayAlertAsync(string.Empty, AppResources.DeviceDetailsReportFailed, AppResources.OkLabel);
            });
        }

        /// <summary>
        /// Only keeps the read; saving waits for StopLogging so that the service's logged values
        /// can be attached.
        /// </summary>
        private void _bluetoothService_DeviceDataRead(object sender, DeviceDataReportData e)
        {
            _reportData = e;
        }

        /// <summary>
        /// Needs a non-null _reportData, which both callers check. It attaches a copy of the
        /// service log, so later logging cannot change the saved values, fixes Interval at 1,
        /// writes the report as XML and adds its path to the stored index.
        /// </summary>
        private async Task SaveDeviceData()
        {
            this.IsLogging = false;
            _reportData.Data = new List<double>(_bluetoothService.Log);
            _reportData.Interval = 1;

            bool success = false;

            try
            {
                // For serial "0042" at 14:03:05 UTC the name is "0042_<yyyyMMdd>_140305.xml". The
                // report stores this bare name, while the index stores the full path taken from
                // the stream.
                string fileName = $"{_reportData.DeviceInfo.FormattedSerialNumber()}_{DateTime.UtcNow:yyyyMMdd_HHmmss}.xml";

                _reportData.FileName = fileName;
                // This is the UTC start recorded by StartLogging.
                _reportData.ReportStartTime = this.LogStartTime;

                string filePath;
                using (var stream = _fileService.GetExternalFileStream(fileName))
                {
                    filePath = stream.Name;
                    await DeviceDataReport.WriteDeviceDataAsync(stream, _reportData);
                }

                var reports = await _storageService.Load(Models.Report.ReportsKey, new List<Models.Report>());

                reports.Add(new Models.Report
                {
                    Date = DateTime.UtcNow,
                    DeviceName = _reportData.DeviceInfo.FormattedSerialNumber(),
                    FileName = filePath,
                    ReportType = Models.ReportType.Data
                });

                await _storageService.Save(Models.Report.ReportsKey, reports);

                success = true;
            }
            catch (Exception)
            {
                // As with the details report, any failure in the write or the index update only
                // selects the failure alert.
                success = false;
            }

            // StopLogging can run off the UI thread, for example through Disconnect from the
            // initialisation task, so the alert is sent to the UI thread.
            Xamarin.Forms.Device.BeginInvokeOnMainThread(async () =>
            {
                if (success)
                {
                    await _dialogService.DisplayAlertAsync(string.Empty, AppResources.DeviceDataReportSuccess, AppResources.OkLabel);
                }
                else
                {
                    await _dialogService.DisplayAlertAsync(string.Empty, AppResources.DeviceDataReportFailed, AppResources.OkLabel);
                }
            });
        }

        /// <summary>
        /// A failed data read turns logging off and shows the same alert as a failed save;
        /// _reportData stays null, so a later stop saves nothing.
        /// </summary>
        private void _bluetoothService_DeviceDataFailed(object sender, EventArgs e)
        {
            Xamarin.Forms.Device.BeginInvokeOnMainThread(async () =>
            {
                this.IsLogging = false;
                await _dialogService.DisplayAlertAsync(string.Empty, AppResources.DeviceDataReportFailed, AppResources.OkLabel);
            });
        }

        /// <summary>
        /// Needs the settings, the calibration and a poll, so every poll that arrives before
        /// initialisation finishes is ignored. Each channel is routed by its own unit type:
        /// dew-point units go to the temperature method, concentration units to the concentration
        /// method, and any other type leaves that reading unchanged.
        /// </summary>
        private void ProcessReadings(PollData data)
        {
            if (_settings == null || _calCert == null || data == null)
            {
                return;
            }

            switch (_settings.Units1)
            {
                case Models.Bluetooth.Enums.UNIT_TYPE.CTD:
                case Models.Bluetooth.Enums.UNIT_TYPE.FTD:
                    ProcessTemperatureDewPoint_1(data);
                    break;
                case Models.Bluetooth.Enums.UNIT_TYPE.PPMV:
                case Models.Bluetooth.Enums.UNIT_TYPE.PPMW:
                case Models.Bluetooth.Enums.UNIT_TYPE.GM3:
                case Models.Bluetooth.Enums.UNIT_TYPE.LBMMSCF:
                    ProcessConcentration_1(data);
                    break;
            }

            switch (_settings.Units2)
            {
                case Models.Bluetooth.Enums.UNIT_TYPE.CTD:
                case Models.Bluetooth.Enums.UNIT_TYPE.FTD:
                    ProcessTemperatureDewPoint_2(data);
                    break;
                case Models.Bluetooth.Enums.UNIT_TYPE.PPMV:
                case Models.Bluetooth.Enums.UNIT_TYPE.PPMW:
                case Models.Bluetooth.Enums.UNIT_TYPE.GM3:
                case Models.Bluetooth.Enums.UNIT_TYPE.LBMMSCF:
                    ProcessConcentration_2(data);
                    break;
            }
        }

        /// <summary>
        /// Converts only from Fahrenheit to Celsius, and only when the user forces Celsius on a
        /// device reporting FTD; a CTD value is shown as the device sent it.
        /// </summary>
        private void ProcessTemperatureDewPoint_1(PollData data)
        {
            double value = data.SensorMain;

            if (_preferencesService.OverrideDeviceUnits && _preferencesService.TemperatureUnit == "degc" && _settings.Units1 == Models.Bluetooth.Enums.UNIT_TYPE.FTD)
            {
                value = Models.Conversions.FahrenheitToCelsius(value);
            }

            // Celsius when the user forces it or the device reports CTD, otherwise Fahrenheit. So
            // a CTD device is still shown in Celsius when the user prefers Fahrenheit, which
            // matches the unconverted value.
            var unit = (_preferencesService.OverrideDeviceUnits && _preferencesService.TemperatureUnit == "degc") || _settings.Units1 == Models.Bluetooth.Enums.UNIT_TYPE.CTD ? "degc" : "degf";

            Reading1ViewModel.ReadingValue = value;
            Reading1ViewModel.ScaleValue = value;
            Reading1ViewModel.ReadingUnit = unit == "degc" ? AppResources.DegCDewpointLabel : AppResources.DegFDewpointLabel;
            Reading1ViewModel.Unit = unit;
            // The fixed scale is the same span in either unit: −120 °C is −184 °F and 20 °C is 68
            // °F.
            Reading1ViewModel.ScaleMin = unit == "degc" ? -120 : -184;
            Reading1ViewModel.ScaleMax = unit == "degc" ? 20 : 68;
            // The calibration limits are used as Celsius and converted only for a Fahrenheit
            // display.
            Reading1ViewModel.RangeMin = unit == "degc" ? _calCert.SensorLimitLow : Conversions.CelsiusToFahrenheit(_calCert.SensorLimitLow);
            Reading1ViewModel.RangeMax = unit == "degc" ? _calCert.SensorLimitHigh : Conversions.CelsiusToFahrenheit(_calCert.SensorLimitHigh);
            Reading1ViewModel.SensorColor = Conversions.ToColor(_calCert.SensorType);
            Reading1ViewModel.Log10Scale = false;

            // calculate pressure
            if (_settings.SetAtmosPressure1 == Models.Bluetooth.Enums.BOOLEAN.TRUE)
            {
                Reading1ViewModel.ReadingParameter = AppResources.AtAtmosphericLabel;
            }
            else
            {
                // The device's pressure unit picks which stored pressure field is read. That value
                // goes to pascals and then to the preferred unit, which is the user's unit when
                // overriding and otherwise the device's own; an unmatched device unit leaves 0.
                var bluetoothPressureUnit = _settings.SetPressureUnits1.ToString().ToLower();
                var preferencePressureUnit = _preferencesService.OverrideDeviceUnits ? _preferencesService.PressureUnit : _settings.SetPressureUnits1.ToString().ToLower();

                var pressure = 0.0;
                switch (bluetoothPressureUnit)
                {
                    case "kpa":
                        pressure = Conversions.ToPascals(_settings.Pressure_KPA1, "kpa");
                        break;
                    case "barg":
                        pressure = Conversions.ToPascals(_settings.Pressure_BARG1, "barg");
                        break;
                    case "psig":
                        pressure = Conversions.ToPascals(_settings.Pressure_PSIG1, "psig");
                        break;
                    case "mgm3":
                        pressure = Conversions.ToPascals(_settings.Pressure_KGCM2_1, "mgm3");
                        break;
                }

                pressure = Conversions.FromPascals(pressure, preferencePressureUnit);

                // Rounded to a whole number with halves away from zero, so 2.5 becomes 3 and −2.5
                // becomes −3; the unit text is looked up by the preferred unit.
                Reading1ViewModel.ReadingParameter = string.Format(AppResources.AtPressureLabel, Math.Round(pressure, 0, MidpointRounding.AwayFromZero), Collections.UnitCodeLookup[preferencePressureUnit]);
            }

            Reading1ViewModel.Refresh();
        }

        /// <summary>
        /// Converts SensorMain through the concentration calculations, starting from the device
        /// unit, and shows the result in the preferred unit. The scale always shows the dew point
        /// at atmospheric pressure, on a log10 scale, rather than the concentration.
        /// </summary>
        private void ProcessConcentration_1(PollData data)
        {
            var bluetoothUnit = _settings.Units1.ToString().ToLower();
            var value = data.SensorMain;

            // The device's GM3 unit is passed as "mgm3", the key that the calculations and the
            // lookup cases here use.
            if (_settings.Units1 == Models.Bluetooth.Enums.UNIT_TYPE.GM3)
            {
                bluetoothUnit = "mgm3";
            }

            var calculations = Calculations.GetConcentrationCalculations(value, _preferencesService.NaturalGas, bluetoothUnit, Convert.ToDouble(_settings.GasWeight));

            var preferenceUnit = _preferencesService.OverrideDeviceUnits ? _preferencesService.ConcentrationUnit : bluetoothUnit;

            var gasValue = 0.0;
            var gasUnit = string.Empty;
            var gasTarget = string.Empty;
            var gasParam = string.Empty;
            // Defaults used when the preferred unit matches no case: value 0, empty labels, and a
            // scale from 0.001 to 40000.
            var gasMin = 1e-3;
            var gasMax = 40000;

            switch (preferenceUnit)
            {
                case "ppmv":
                    gasValue = calculations.PpmVolume;
                    gasUnit = Collections.UnitCodeLookup["ppmv"];
                    gasTarget = "ppmv";
                    gasParam = string.Empty;
                    gasMin = 1e-3;
                    gasMax = 100000;
                    break;
                case "ppmw":
                    gasValue = calculations.PpmWeight;
                    gasUnit = Collections.UnitCodeLookup["ppmw"];
                    gasTarget = "ppmw";
                    gasParam = string.Format(AppResources.MolecularWeightLabel, _settings.GasWeight);
                    gasMin = 1e-3;
                    gasMax = 100000;
                    break;
                case "mgm3":
                    gasValue = calculations.AbsHumidity;
                    gasUnit = Collections.UnitCodeLookup["mgm3"];
                    gasTarget = "mgm3";
                    gasParam = string.Empty;
                    gasMin = 1e-6;
                    gasMax = 10000;
                    break;
                case "lbmmscf":
                    gasValue = calculations.LbsPerMmscf;
                    gasUnit = Collections.UnitCodeLookup["lbmmscf"];
                    gasTarget = "lbmmscf";
                    // The gas label follows the device's gas type, while the calculation above
                    // uses the user's natural-gas preference.
                    gasParam = _settings.GasType == Models.Bluetooth.Enums.GAS_TYPE.NATURAL_GAS ? AppResources.InNaturalGasLabel : AppResources.InIdealGasLabel;
                    gasMin = 1e-6;
                    gasMax = 10000;
                    break;
            }

            Reading1ViewModel.ReadingValue = gasValue;
            Reading1ViewModel.ScaleValue = calculations.DewPointAtAtmospheric;
            Reading1ViewModel.ReadingUnit = gasUnit;
            Reading1ViewModel.Unit = gasTarget;
            Reading1ViewModel.ReadingParameter = gasParam;
            Reading1ViewModel.ScaleMin = gasMin;
            Reading1ViewModel.ScaleMax = gasMax;
            // Unlike the dew-point path, the limits are passed without unit conversion.
            Reading1ViewModel.RangeMin = _calCert.SensorLimitLow;
            Reading1ViewModel.RangeMax = _calCert.SensorLimitHigh;
            Reading1ViewModel.SensorColor = Conversions.ToColor(_calCert.SensorType);
            Reading1ViewModel.Log10Scale = true;
            Reading1ViewModel.Refresh();
        }

        /// <summary>
        /// Applies the same unit rules as the first channel to SensorSub and Units2, but sets only
        /// the value, the labels, the unit and the pressure parameter; the second reading's scale,
        /// range, colour and log setting keep their earlier values.
        /// </summary>
        private void ProcessTemperatureDewPoint_2(PollData data)
        {
            double value = data.SensorSub;

            if (_preferencesService.OverrideDeviceUnits && _preferencesService.TemperatureUnit == "degc" && _settings.Units2 == Models.Bluetooth.Enums.UNIT_TYPE.FTD)
            {
                value = Models.Conversions.FahrenheitToCelsius(value);
            }

            var unit = (_preferencesService.OverrideDeviceUnits && _preferencesService.TemperatureUnit == "degc") || _settings.Units2 == Models.Bluetooth.Enums.UNIT_TYPE.CTD ? "degc" : "degf";
            var unitLabel = unit == "degc" ? AppResources.DegCDewpointLabel : AppResources.DegFDewpointLabel;

            Reading2ViewModel.ReadingValue = value;
            Reading2ViewModel.ReadingUnit = unitLabel;
            Reading2ViewModel.Unit = unit;

            if (_settings.SetAtmosPressure2 == Models.Bluetooth.Enums.BOOLEAN.TRUE)
            {
                Reading2ViewModel.ReadingParameter = AppResources.AtAtmosphericLabel;
            }
            else
            {
                var bluetoothPressureUnit = _settings.SetPressureUnits2.ToString().ToLower();
                var preferencePressureUnit = _preferencesService.OverrideDeviceUnits ? _preferencesService.PressureUnit : _settings.SetPressureUnits2.ToString().ToLower();

                var pressure = 0.0;
                switch (bluetoothPressureUnit)
                {
                    case "kpa":
                        pressure = Conversions.ToPascals(_settings.Pressure_KPA2, "kpa");
                        break;
                    case "barg":
                        pressure = Conversions.ToPascals(_settings.Pressure_BARG2, "barg");
                        break;
                    case "psig":
                        pressure = Conversions.ToPascals(_settings.Pressure_PSIG2, "psig");
                        break;
                    case "mgm3":
                        pressure = Conversions.ToPascals(_settings.Pressure_KGCM2_2, "mgm3");
                        break;
                }

                pressure = Conversions.FromPascals(pressure, preferencePressureUnit);

                Reading2ViewModel.ReadingParameter = string.Format(AppResources.AtPressureLabel, Math.Round(pressure, 0, MidpointRounding.AwayFromZero), Collections.UnitCodeLookup[preferencePressureUnit]);
            }

            Reading2ViewModel.Refresh();
        }

        /// <summary>
        /// Second-channel form of ProcessConcentration_1 on SensorSub: "gm3" is mapped to "mgm3" in
        /// the same way, only the value, unit and parameter are set, and an unmatched preferred
        /// unit shows 0 with empty labels.
        /// </summary>
        private void ProcessConcentration_2(PollData data)
        {
            var bluetoothUnit = _settings.Units2.ToString().ToLower();
            bluetoothUnit = bluetoothUnit == "gm3" ? "mgm3" : bluetoothUnit;

            var preferenceUnit = _preferencesService.OverrideDeviceUnits ? _preferencesService.ConcentrationUnit : bluetoothUnit;

            var calculations = Calculations.GetConcentrationCalculations(data.SensorSub, _preferencesService.NaturalGas, bluetoothUnit, Convert.ToDouble(_settings.GasWeight));

            var gasValue = 0.0;
            var gasUnit = string.Empty;
            var gasTarget = string.Empty;
            var gasParam = string.Empty;

            switch (preferenceUnit)
            {
                case "ppmv":
                    gasValue = calculations.PpmVolume;
                    gasUnit = Collections.UnitCodeLookup["ppmv"];
                    gasTarget = "ppmv";
                    gasParam = string.Empty;
                    break;
                case "ppmw":
                    gasValue = calculations.PpmWeight;
                    gasUnit = Collections.UnitCodeLookup["ppmw"];
                    gasTarget = "ppmw";
                    gasParam = string.Format(AppResources.MolecularWeightLabel, _settings.GasWeight);
                    break;
                case "mgm3":
                    gasValue = calculations.AbsHumidity;
                    gasUnit = Collections.UnitCodeLookup["mgm3"];
                    gasTarget = "mgm3";
                    gasParam = string.Empty;
                    break;
                case "lbmmscf":
                    gasValue = calculations.LbsPerMmscf;
                    gasUnit = Collections.UnitCodeLookup["lbmmscf"];
                    gasTarget = "lbmmscf";
                    gasParam = _settings.GasType == Models.Bluetooth.Enums.GAS_TYPE.NATURAL_GAS ? AppResources.InNaturalGasLabel : AppResources.InIdealGasLabel;
                    break;
            }

            Reading2ViewModel.ReadingValue = gasValue;
            Reading2ViewModel.ReadingUnit = gasUnit;
            Reading2ViewModel.Unit = gasTarget;
            Reading2ViewModel.ReadingParameter = gasParam;
            Reading2ViewModel.Refresh();
        }

        private async Task Connect()
        {
            // Initialisation follows from the Connected state event, not from this call.
            await _bluetoothService.Connect();
        }

        private async Task Disconnect()
        {
            // Stops logging first, so an active session with received data is saved before the
            // link goes; then the title and readings are reset.
            await StopLogging();
            await _bluetoothService.Disconnect();
            ClearDisplay();
        }

        /// <summary>
        /// Set while OnConnected's background initialisation runs; cleared when the task takes its
        /// polling shortcut or reaches its last step.
        /// </summary>
        private bool _isInitialising;

        private void ClearDisplay()
        {
            Title = AppResources.DevicePageTitle;
            Reading1ViewModel.Stop();
            Reading2ViewModel.Stop();
        }

        /// <summary>
        /// Requires a registered user. Otherwise it asks whether to register, navigates to
        /// registration on yes, and ends this request either way. Then it needs file permission
        /// before it marks the page busy and starts the read.
        /// </summary>
        private async Task GetDeviceDetails()
        {
            var proceed = false;
            if (_preferencesService.HasRegistered)
            {
                proceed = true;
            }
            else
            {
                bool result = await _dialogService.DisplayAlertAsync(string.Empty, AppResources.ReportsMenuDisabledMessage, AppResources.YesLabel, AppResources.NoLabel);
                if (result)
                {
                    _eventAggregator.GetEvent<MasterNavigateEvent>().Publish("NavigationPage/DevicePage/RegisterPage");
                }
            }

            if (!proceed)
            {
                return;
            }

            if (!await _fileService.CheckReadWritePermission())
            {
                return;
            }

            this.GettingDeviceDetails = true;
            // Not awaited: the outcome comes back through DeviceDetailsRead or
            // DeviceDetailsFailed.
            _bluetoothService.GetDeviceDetailsReport();
        }

        /// <summary>
        /// Uses the same registration and permission checks as GetDeviceDetails.
        /// </summary>
        private async Task StartLogging()
        {
            var proceed = false;
            if (_preferencesService.HasRegistered)
            {
                proceed = true;
            }
            else
            {
                bool result = await _dialogService.DisplayAlertAsync(string.Empty, AppResources.ReportsMenuDisabledMessage, AppResources.YesLabel, AppResources.NoLabel);
                if (result)
                {
                    _eventAggregator.GetEvent<MasterNavigateEvent>().Publish("NavigationPage/DevicePage/RegisterPage");
                }
            }

            if (!proceed)
            {
                return;
            }

            if (!await _fileService.CheckReadWritePermission())
            {
                return;
            }

            // Drops the previous session's data and log before logging starts, records the UTC
            // start time, and asks for the device-data read whose result DeviceDataRead keeps.
            _reportData = null;
            _bluetoothService.Log.Clear();
            this.IsLogging = true;
            this.LogStartTime = DateTime.UtcNow;
            _bluetoothService.GetDeviceDataReport();
        }

        private async Task StopLogging()
        {
            // If the device-data read has not arrived yet, logging stops below without saving
            // anything.
            if (!this.IsLogging)
            {
                // not logging, no need to save data
                return;
            }

            // SaveDeviceData turns logging off as well; setting it here also covers the case with
            // no data.
            this.IsLogging = false;

            if (_reportData != null)
            {
                await SaveDeviceData();
            }
        }

        /// <summary>
        /// Initialises a connected device in the background. The title comes from the device name.
        /// If the service already polls, its settings and calibration are copied; otherwise they
        /// are read with short pauses before polling starts, and the device is disconnected if
        /// either read returns null.
        /// </summary>
        private void OnConnected()
        {
            // OnConnected can be reached from both page navigation and the state event. This guard
            // stops a second initialisation while one runs.
            if (_isInitialising)
            {
                return;
            }

            _isInitialising = true;

            // initialise device on threadpool
            Task.Run(async () =>
            {
                // clean up name
                var serialNumber = _bluetoothService.DeviceName;
                if (serialNumber != null)
                {
                    Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                    {
                        // A "dalronia" prefix of 9 characters, its separator included, is removed in
                        // any case. For example, "DalroNia-0042" becomes "0042".
                        Title = serialNumber.StartsWith("dalronia", StringComparison.CurrentCultureIgnoreCase) ? serialNumber.Substring(Math.Min(9, serialNumber.Length)) : serialNumber;
                    });
                }

                // A page opened while polling runs (from the banner, or under the graph) shows what
                // the connect read, without a second initialisation.
                if (_bluetoothService.IsPolling)
                {
                    _settings = _bluetoothService.Settings;
                    _calCert = _bluetoothService.CalCert;
                    _isInitialising = false;
                    return;
                }

                // load device data
                var good = false;
                // Waits 1 s after connect before the first request and 250 ms between the later
                // steps.
                await Task.Delay(1000);
                _settings = await _bluetoothService.GetDeviceSettings();

                good = _settings != null;

                // if we got settings, get cal cert
                if (good)
                {
                    await Task.Delay(250);
                    _calCert = await _bluetoothService.GetCalCert();

                    good = _calCert != null;
                }

                // if we got both settings and cal cert, start polling
                if (good)
                {
                    await Task.Delay(250);
                    _bluetoothService.StartPolling();
                }
                else
                {
                    // otherwise disconnect
                    await Disconnect();
                }

                // Reached after polling starts or after the disconnect, so a later Connected event
                // can initialise again.
                _isInitialising = false;
            });
        }

        private void ShowGraph()
        {
            // The graph is opened only while connected; in any other state the command does
            // nothing.
            if (_bluetoothService.DeviceState != DeviceState.Connected)
            {
                return;
            }

            _eventAggregator.GetEvent<MasterNavigateEvent>().Publish("NavigationPage/DevicePage/GraphPage");
        }

        private async Task Log()
        {
            // Toggles on the service's flag, so a session started elsewhere is stopped and saved
            // here.
            if (!this.IsLogging)
            {
                await StartLogging();
            }
            else
            {
                await StopLogging();
            }
        }

        public override void OnBackButtonPressed()
        {
            // Back publishes navigation to the connect page; it neither disconnects nor stops
            // logging.
            Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
            {
                // return to connect page
                _eventAggregator.GetEvent<MasterNavigateEvent>().Publish("NavigationPage/ConnectPage");
            });
        }
    }
}
