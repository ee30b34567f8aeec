/*
 * Supplies the fixed choice lists and lookups the view models show: unit codes and their labels,
 * gas ids with localized names and molecular weights, gas model types, languages, countries and
 * timeouts. Each Get method builds a new list on every call. The dictionaries are created once,
 * when the class is first used, and all callers share them. The unit ids are the same strings that
 * Calculations switches on and that GetAtmosphericPressure expects.
 */
using System.Collections.Generic;
using System.Linq;
using DalroNia.Resources;
using DalroNia.ViewModels;
using DalroNia.ViewModels.Calcs;
using SkiaSharp;
using Bia.Countries.Iso3166;

namespace DalroNia.Models {
    public static class Collections {

        /// <summary>
        /// Maps unit ids to display labels. Reading a key that is not listed through the indexer
        /// throws KeyNotFoundException, so TryGetValue suits codes that may be absent.
        /// </summary>
        public static Dictionary<string, string> UnitCodeLookup = new Dictionary<string, string> {
            { "degc", "°C" },
            { "degf", "°F" },
            { "ppmv", "ppm(V)" },
            { "ppmw", "ppm(W)" },
            { "mgm3", "mg/m³" },
            { "lbmmscf", "lb/MMSCF" },
            { "bara", "bara" },
            { "barg", "barg" },
            { "psia", "psia" },
            { "psig", "psig" },
            { "kpa", "kPa" },
            { "pa", "SVP Pa" },
            { "mpa", "MPa" }
        };

        /// <summary>
        /// Localized gas names are read from AppResources once, when this static field is
        /// initialized, whereas GetGases reads them on every call.
        /// </summary>
        public static Dictionary<string, string> GasTypeLookup = new Dictionary<string, string> {
            { "air", AppResources.Air },
            { "nitrogen", AppResources.Nitrogen },
            { "argon", AppResources.Argon },
            { "sf6", AppResources.SF6 },
            { "oxygen", AppResources.Oxygen },
            { "hydrogen", AppResources.Hydrogen },
            { "co2", AppResources.CO2 },
        };

        /// <summary>
        /// Ids are culture names in language-region form.
        /// </summary>
        public static List<LanguageViewModel> GetLanguages() {
            return new List<LanguageViewModel> {
                new LanguageViewModel { Id = "en-GB", Name = "English" },
                new LanguageViewModel { Id = "fr-FR", Name = "Français" },
            };
        }

        /// <summary>
        /// Ids match concentration unitCode cases of Calculations.GetConcentrationCalculations.
        /// </summary>
        public static List<ConcentrationUnitViewModel> GetConcentrationUnits() {
            return new List<ConcentrationUnitViewModel> {
                new ConcentrationUnitViewModel { Id = "ppmv", Name = "ppm(V)" },
                new ConcentrationUnitViewModel { Id = "ppmw", Name = "ppm(W)" },
                new ConcentrationUnitViewModel { Id = "mgm3", Name = "mg/m³" },
                new ConcentrationUnitViewModel { Id = "lbmmscf", Name = "lb/MMSCF" }
            };
        }

        public static List<PressureUnitViewModel> GetPressureUnits() {
            return new List<PressureUnitViewModel> {
                new PressureUnitViewModel { Id = "bara", Name = "bara" },
                new PressureUnitViewModel { Id = "barg", Name = "barg" },
                new PressureUnitViewModel { Id = "psia", Name = "psia" },
                new PressureUnitViewModel { Id = "psig", Name = "psig" },
                new PressureUnitViewModel { Id = "kpa", Name = "kPa" },
                new PressureUnitViewModel { Id = "mpa", Name = "MPa" }
            };
        }

        public static List<TemperatureUnitViewModel> GetTemperatureUnits() {
            return new List<TemperatureUnitViewModel> {
                new TemperatureUnitViewModel { Id = "degc", Name = "°C" },
                new TemperatureUnitViewModel { Id = "degf", Name = "°F" }
            };
        }

        /// <summary>
        /// Returns display text for standard atmospheric pressure in the given unit. Gauge units
        /// read 0 because they measure relative to atmosphere. Any other code, including null,
        /// falls to the default of 0 barg.
        /// </summary>
        public static string GetAtmosphericPressure(string units) {
            switch (units) {
                case "bara":
                    return "1 bara";
                case "barg":
                    return "0 barg";
                case "psia":
                    return "14.7 psia";
                case "psig":
                    return "0 psig";
                case "kpa":
                    return "101.325 kPa";
                case "mpa":
                    return "0.101325 MPa";
                default:
                    return "0 barg";
            }
        }

        /// <summary>
        /// These molecular weights repeat the numbers in MolecularWeights, and a change to one list
        /// does not reach the other.
        /// </summary>
        public static List<GasViewModel> GetGases() {
            return new List<GasViewModel> {
                new GasViewModel { Id = "air", Name = AppResources.Air, MolecularWeight = 29 },
                new GasViewModel { Id = "nitrogen", Name = AppResources.Nitrogen, MolecularWeight = 28 },
                new GasViewModel { Id = "argon", Name = AppResources.Argon, MolecularWeight = 40 },
                new GasViewModel { Id = "sf6", Name = AppResources.SF6, MolecularWeight = 146 },
                new GasViewModel { Id = "oxygen", Name = AppResources.Oxygen, MolecularWeight = 32 },
                new GasViewModel { Id = "hydrogen", Name = AppResources.Hydrogen, MolecularWeight = 2 },
                new GasViewModel { Id = "co2", Name = AppResources.CO2, MolecularWeight = 44 },
            };
        }

        public static List<GasTypeViewModel> GetGasTypes() {
            return new List<GasTypeViewModel> {
                new GasTypeViewModel { Id = "ideal", Name = AppResources.IdealGasType },
                new GasTypeViewModel { Id = "natural", Name = AppResources.NaturalGasType }
            };
        }

        /// <summary>
        /// Keeps only countries with a non-blank ActiveDirectoryName. It lists the four top codes
        /// first, in topCodes order, then the rest in CountryList order with those four excluded,
        /// so none appears twice.
        /// </summary>
        public static List<CountryViewModel> GetCountries() {
            var countries = Countries.CountryList
                .Where(c => !string.IsNullOrWhiteSpace(c.ActiveDirectoryName))
                .ToList();

            var topCodes = new[]
            {
                CountryCode.US, // United States
                CountryCode.GB, // United Kingdom
                CountryCode.FR, // France
                CountryCode.DE, // Germany
            };

            var trimmedList = new List<CountryViewModel>();
            // Relies on each top code still being present after the filter, since the
            // FirstOrDefault result is read directly.
            foreach (var tc in topCodes) {
                var country = countries.FirstOrDefault(c => c.Alpha2 == tc);
                trimmedList.Add(new CountryViewModel { Id = country.ShortName, Name = country.ActiveDirectoryName });
            }

            var final = countries
                .Where(c => topCodes.All(tc => c.Alpha2 != tc))
                .Select(c => new CountryViewModel { Id = c.ShortName, Name = c.ActiveDirectoryName })
                .ToList();

            trimmedList.AddRange(final);

            return trimmedList;
        }

        /// <summary>
        /// Entries are listed in display order, and each value, including the final -1, is passed
        /// as given to TimeoutViewModel.
        /// </summary>
        public static List<TimeoutViewModel> GetTimeouts() {
            return new List<TimeoutViewModel> {
                new TimeoutViewModel(10),
                new TimeoutViewModel(20),
                new TimeoutViewModel(30),
                new TimeoutViewModel(45),
                new TimeoutViewModel(60),
                new TimeoutViewModel(90),
                new TimeoutViewModel(120),
                new TimeoutViewModel(180),
                new TimeoutViewModel(300),
                new TimeoutViewModel(600),
                new TimeoutViewModel(1800),
                new TimeoutViewModel(-1)
            };
        }

    /// <summary>
    /// A getter-only auto-property with an initializer, so every read returns the same dictionary
    /// instance and a change made through it is seen by all other readers.
    /// </summary>
    public static Dictionary<string, int> MolecularWeights { get; } = new Dictionary<string, int> {
            { "air", 29 },
            { "nitrogen", 28 },
            { "argon", 40 },
            { "sf6", 146 },
            { "oxygen", 32 },
            { "hydrogen", 2 },
            { "co2", 44 },
        };
    }
}
