/*
 * Plain data holder for a contact entry: identifier, label and icon.
 */
namespace DalroNia.ViewModels
{
    public class ContactItemViewModel
    {
        public string Id { get; set; }

        public string Label { get; set; }

        public string Icon { get; set; }
    }
}
