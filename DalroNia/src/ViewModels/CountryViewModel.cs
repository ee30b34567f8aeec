/*
 * Plain data holder pairing a country identifier with its name.
 */
namespace DalroNia.ViewModels
{
    public class CountryViewModel
    {
        public string Id { get; set; }

        public string Name { get; set; }
    }
}
