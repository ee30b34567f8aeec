/*
 * Shows a menu panel whose load and unload calls follow the page appearing and disappearing, and
 * blocks the hardware back button.
 */
using DalroNia.Controls;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DalroNia.Views
{
    public partial class MenuPage : CustomContentPage
    {
        public MenuPage()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            MenuPanel.OnLoaded();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            MenuPanel.OnUnloaded();
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true marks the back press as handled, so Xamarin.Forms neither pops this
            // page nor lets the platform close it.
            return true;
        }
    }
}
