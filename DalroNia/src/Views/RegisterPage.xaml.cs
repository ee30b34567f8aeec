using DalroNia.Controls;
using DalroNia.ViewModels.Base;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DalroNia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RegisterPage : CustomContentPage
    {
        public RegisterPage()
        {
            InitializeComponent();
        }

        protected override bool OnBackButtonPressed()
        {
            (BindingContext as BaseViewModel)?.OnBackButtonPressed();
            // Returning true always consumes the back press, so navigation happens only if the
            // view model performs it (RegisterPageViewModel sets BackToMenu).
            return true;
        }
    }
}
