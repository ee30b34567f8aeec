/*
 * Popup page with no logic of its own; its content comes from the paired XAML.
 */
using Rg.Plugins.Popup.Enums;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DalroNia.Views.Popups
{
    public partial class PercentRhPopup : PopupPage
    {
        public PercentRhPopup()
        {
            // Loads the XAML layout; named elements stay null until this runs.
            InitializeComponent();
        }
    }
}
