/*
 * Plain data holder pairing a language identifier with its name.
 */
namespace DalroNia.ViewModels
{
    public class LanguageViewModel
    {
        public string Id { get; set; }

        public string Name { get; set; }
    }
}
