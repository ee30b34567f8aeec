/*
 * Page that forwards its lifecycle to MenuPanel, which is defined in the page's XAML: OnLoaded
 * runs each time the page appears, and OnUnloaded each time it disappears.
 */
using Xamarin.Forms;

namespace DalroNia.Views
{
    public partial class MainMasterPage : ContentPage
    {
        public MainMasterPage()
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
    }
}
