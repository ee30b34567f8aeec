/*
 * Wraps the Xamarin.Essentials Barometer in bindable properties. Enable attaches the reading
 * handler and starts the sensor. Each reading is stored in pascals and formatted as a label on the
 * main thread, and Disable stops the sensor and clears both properties. Both calls are skipped
 * when the device barometer preference is off, unless overridePreferences is true.
 */
using System;
using Prism.Mvvm;
using DalroNia.Models;
using DalroNia.Resources;
using DalroNia.Services;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace DalroNia.ViewModels.Calcs
{
    public class BarometerViewModel : BindableBase
    {
        private readonly IPreferencesService _preferencesService;
        /// <summary>
        /// Held in pascals; null before the first reading and after Disable.
        /// </summary>
        private double? _atmosphericPressure;

        public double? AtmosphericPressure
        {
            get => _atmosphericPressure;
            set => SetProperty(ref _atmosphericPressure, value);
        }

        private string _atmosphericPressureLabel;

        public string AtmosphericPressureLabel
        {
            get => _atmosphericPressureLabel;
            set => SetProperty(ref _atmosphericPressureLabel, value);
        }

        public BarometerViewModel(IPreferencesService preferencesService)
        {
            _preferencesService = preferencesService;
        }

        public bool Enable(bool overridePreferences = false)
        {
            if(!overridePreferences && !_preferencesService.UseDeviceBarometer)
                return false;
            AtmosphericPressureLabel = AppResources.BarometerStarting;
            // The handler is attached before Start and stays attached even if Start throws, until
            // Disable detaches it.
            Barometer.ReadingChanged += Barometer_ReadingChanged;
            try
            {
                Barometer.Start(SensorSpeed.Default);
                // Only a successful start returns true; a failure leaves a warning or error text
                // in the label and returns false.
                return true;
            }
            catch(FeatureNotSupportedException)
            {
                AtmosphericPressureLabel = AppResources.BarometerNotSupportedWarning;
            }
            catch(Exception)
            {
                AtmosphericPressureLabel = AppResources.BarometerError;
            }
            return false;
        }

        public void Disable(bool overridePreferences = false)
        {
            if(!overridePreferences && !_preferencesService.UseDeviceBarometer)
                return;
            // Stop errors are swallowed, so the handler is still detached and both properties are
            // still cleared.
            try
            {
                Barometer.Stop();
            }
            catch
            {

            }
            Barometer.ReadingChanged -= Barometer_ReadingChanged;
            AtmosphericPressureLabel = null;
            AtmosphericPressure = null;
        }

        private void Barometer_ReadingChanged(object sender, BarometerChangedEventArgs e)
        {
            // Hectopascals to pascals, e.g. 1013.25 hPa gives 101325 Pa.
            var pascals = e.Reading.PressureInHectopascals * 100.0;
            // The label uses psia only when that is the preferred unit; every other preference
            // displays bara.
            var pressureCode = _preferencesService.PressureUnit == "psia" ? "psia" : "bara";
            var convertedPressure = Conversions.FromPascals(pascals, pressureCode);
            // Sensor events may arrive off the UI thread, so bound properties are set on the main
            // thread.
            Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
            {
                AtmosphericPressure = pascals;
                AtmosphericPressureLabel = Conversions.FormatValue(convertedPressure, pressureCode) + ' ' + Collections.UnitCodeLookup[pressureCode];
            });
        }

    }
}
