/*
 * Persisted user settings: registration state, gas and unit choices, culture, timeout, last launch
 * time and ambient temperature. SkipRegistration has only a getter, so callers can read it but
 * cannot set it through this interface.
 */
using System;
using System.Runtime.CompilerServices;

namespace DalroNia.Services
{
    public interface IPreferencesService
        {
            bool HasRegistered { get; set; }

            bool NaturalGas { get; set; }

            bool UseDeviceBarometer { get; set; }

            string PressureUnit { get; set; }
            string TemperatureUnit { get; set; }
            string Gas { get; set; }
            string ConcentrationUnit { get; set; }
            string CultureName { get; set; }
            int TimeoutSeconds { get; set; }
            DateTime LastLaunchTime { get; set; }
            bool SkipRegistration { get; }
            bool OverrideDeviceUnits { get; set; }
            double AmbientTemperature { get; set; }
        }
    
}
