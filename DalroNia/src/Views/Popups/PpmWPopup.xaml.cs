/*
 * A popup page whose layout comes from XAML that is compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Pages;

namespace DalroNia.Views.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PpmWPopup : PopupPage
    {
        public PpmWPopup()
        {
            // Loads the page's XAML layout; it must run before any named element is used.
            InitializeComponent();
        }
    }
}
