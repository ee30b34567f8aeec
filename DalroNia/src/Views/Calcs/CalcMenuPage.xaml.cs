/*
 * Loads the page's XAML layout and hands hardware back-button presses to its view model.
 */
using Xamarin.Forms;

using DalroNia.ViewModels.Base;
using DalroNia.Controls;


namespace DalroNia.Views.Calcs
{
    public partial class CalcMenuPage : CustomContentPage
    {
        public CalcMenuPage()
        {
            InitializeComponent();
        }

        protected override bool OnBackButtonPressed()
        {
            var vm = BindingContext as BaseViewModel;
            vm?.OnBackButtonPressed();

            // Returning true marks the press as handled, so the page stays even when there is no
            // view model.
            return true;
        }
    }
}
