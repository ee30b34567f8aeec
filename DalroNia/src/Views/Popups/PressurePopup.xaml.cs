/*
 * A popup page from the Rg.Plugins.Popup library, with its layout and content defined in compiled
 * XAML.
 */
using Rg.Plugins.Popup.Animations;
using Rg.Plugins.Popup.Enums;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace DalroNia.Views.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PressurePopup : PopupPage
    {
        /// <summary>
        /// Loads the XAML-defined content; no other setup happens here.
        /// </summary>
        public PressurePopup() => InitializeComponent();
    }
}
