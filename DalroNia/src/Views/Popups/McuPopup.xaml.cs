/*
 * Code-behind for a popup page whose content is defined in XAML compiled at build time.
 */
using Rg.Plugins.Popup.Pages;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DalroNia.Views.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class McuPopup : PopupPage
    {
        public McuPopup()
        {
            // Builds the XAML-declared content; without this call the popup would show nothing.
            InitializeComponent();
        }

    }
}
