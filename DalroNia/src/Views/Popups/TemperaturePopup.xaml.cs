/*
 * Popup page built entirely from its compiled XAML markup, with no logic of its own.
 */
using Rg.Plugins.Popup.Animations;
using Rg.Plugins.Popup.Enums;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DalroNia.Views.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TemperaturePopup : PopupPage
    {
        public TemperaturePopup()
        {
            // Builds the XAML-declared elements so they exist before anything uses them.
            InitializeComponent();
        }
    }
}
