/*
 * Persists user settings through Xamarin.Essentials Preferences. Each property reads and writes a
 * key named after itself and returns a fixed default when the key is unset. LastLaunchTime is
 * stored as a tick count and rebuilt into a DateTime. SkipRegistration compares it with the
 * current UTC time.
 */
using System;
using DalroNia.Models;
using Xamarin.Essentials;

namespace DalroNia.Services
{
    public class PreferencesService : IPreferencesService
    {
        /// <summary>
        /// Whole days since the last launch during which registration is skipped.
        /// </summary>
        private const int RegistrationSkipDays = 1;

        public bool HasRegistered
        {
            // The key is the property name, so renaming a property leaves the old value behind and
            // returns the default.
            get => Preferences.Get(nameof(HasRegistered), false);
            set => Preferences.Set(nameof(HasRegistered), value);
        }

        public bool NaturalGas
        {
            get => Preferences.Get(nameof(NaturalGas), false);
            set => Preferences.Set(nameof(NaturalGas), value);
        }

        public bool UseDeviceBarometer
        {
            get => Preferences.Get(nameof(UseDeviceBarometer), false);
            set => Preferences.Set(nameof(UseDeviceBarometer), value);
        }

        public string PressureUnit
        {
            get => Preferences.Get(nameof(PressureUnit), "barg");
            set => Preferences.Set(nameof(PressureUnit), value);
        }

        public string TemperatureUnit
        {
            get => Preferences.Get(nameof(TemperatureUnit), "degc");
            set => Preferences.Set(nameof(TemperatureUnit), value);
        }

        public string Gas
        {
            get => Preferences.Get(nameof(Gas), "air");
            set => Preferences.Set(nameof(Gas), value);
        }

        public string ConcentrationUnit
        {
            get => Preferences.Get(nameof(ConcentrationUnit), "ppmv");
            set => Preferences.Set(nameof(ConcentrationUnit), value);
        }
    
        public DateTime LastLaunchTime
        {
            // Stored as a long tick count. The unset default of 0 yields DateTime.MinValue, so a
            // first launch looks long past.
            get => new DateTime(Preferences.Get(nameof(LastLaunchTime), 0L));
            set => Preferences.Set(nameof(LastLaunchTime), value.Ticks);
        }

        public bool SkipRegistration
        {
            get 
            {
                // TimeSpan.Days truncates, so anything under two full days gives true. For
                // example, 1 day 23 hours gives Days 1, and 1 <= 1.
                return (DateTime.UtcNow - LastLaunchTime).Days <= RegistrationSkipDays;
            }
        }

        public string CultureName
        {
            // A null default means no culture has been chosen yet.
            get => Preferences.Get(nameof(CultureName), null);
            set => Preferences.Set(nameof(CultureName), value);

        }

        public bool OverrideDeviceUnits 
        {
             get => Preferences.Get(nameof(OverrideDeviceUnits), false);
            set => Preferences.Set(nameof(OverrideDeviceUnits), value);
        }

        public int TimeoutSeconds
        {
            get => Preferences.Get(nameof(TimeoutSeconds), 300);
            set => Preferences.Set(nameof(TimeoutSeconds), value);
        }

        public double AmbientTemperature
        {
            // When unset, falls back to Calculations.AmbientTemperature.
            get => Preferences.Get(nameof(AmbientTemperature), Calculations.AmbientTemperature);
            set => Preferences.Set(nameof(AmbientTemperature), value);
        }

    }
}
