// Stand-in for Bia.Countries.Iso3166: Countries.CountryList, read from the embedded countries.txt table.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Bia.Countries.Iso3166
{
    public static class Countries
    {
        const string ResourceName = "Bia.Countries.Iso3166.countries.txt";

        static readonly IReadOnlyList<Country> _countryList = Load();

        /// <summary>Every ISO 3166-1 country, in order of ISO English short name.</summary>
        public static IEnumerable<Country> CountryList => _countryList;

        /// <summary>
        /// Reads lines "alpha2|short name|common name"; a blank common name means the short name.
        /// Lines starting with '#' are comments.
        /// </summary>
        static IReadOnlyList<Country> Load()
        {
            var list = new List<Country>();
            var assembly = typeof(Countries).Assembly;
            using (var stream = assembly.GetManifestResourceStream(ResourceName)
                ?? throw new InvalidOperationException("Missing resource " + ResourceName))
            using (var reader = new StreamReader(stream, Encoding.UTF8))
            {
                string line;
                int number = 0;
                while ((line = reader.ReadLine()) != null)
                {
                    number++;
                    if (line.Length == 0 || line[0] == '#')
                        continue;
                    var fields = line.Split('|');
                    if (fields.Length != 3 || !Enum.TryParse(fields[0], false, out CountryCode code) || code == CountryCode.None || !Enum.IsDefined(typeof(CountryCode), code))
                        throw new InvalidDataException($"{ResourceName} line {number} is not 'alpha2|short name|common name': {line}");
                    string shortName = fields[1].Trim();
                    string common = fields[2].Trim();
                    list.Add(new Country(code, shortName, common.Length == 0 ? shortName : common));
                }
            }
            return list.AsReadOnly();
        }
    }
}
