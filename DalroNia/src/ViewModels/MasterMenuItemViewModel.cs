/*
 * Plain data holder for a master menu entry and its target page.
 */
namespace DalroNia.ViewModels
{
    public class MasterMenuItemViewModel
    {
        public string Name { get; set; }

        public string Icon { get; set; }

        public string TargetPage { get; set; }
    }
}
