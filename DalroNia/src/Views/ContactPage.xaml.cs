/*
 * Builds the page from its XAML layout and passes back-button presses to its view model instead of
 * the default back navigation.
 */
using DalroNia.Controls;
using DalroNia.ViewModels.Base;
using Xamarin.Forms;

namespace DalroNia.Views
{
    public partial class ContactPage : CustomContentPage
    {
        public ContactPage()
        {
            InitializeComponent();
        }

        protected override bool OnBackButtonPressed()
        {
            (BindingContext as BaseViewModel)?.OnBackButtonPressed();
            // Returning true marks the press handled, so the page is never popped by default, even
            // without a BaseViewModel.
            return true;
        }
    }
}
