// Stand-in for Bia.Countries.Iso3166: Country, one ISO 3166-1 entry.
namespace Bia.Countries.Iso3166
{
    public sealed class Country
    {
        public Country(CountryCode alpha2, string shortName, string activeDirectoryName)
        {
            Alpha2 = alpha2;
            ShortName = shortName;
            ActiveDirectoryName = activeDirectoryName;
        }

        /// <summary>The ISO 3166-1 alpha-2 code.</summary>
        public CountryCode Alpha2 { get; }

        /// <summary>The ISO English short name, e.g. "United States of America".</summary>
        public string ShortName { get; }

        /// <summary>The common (directory) name, e.g. "United States".</summary>
        public string ActiveDirectoryName { get; }

        public override string ToString() => Alpha2 + " " + ActiveDirectoryName;
    }
}
