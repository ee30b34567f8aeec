/*
 * Shows the privacy policy and closes it by going back, handing the parameters it was opened with
 * to the previous page.
 */
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using DalroNia.Models;
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace DalroNia.ViewModels
{
    public class PrivacyPolicyPageViewModel : ViewModelBase
    {
        /// <summary>
        /// Null until OnNavigatedTo runs, then replaced on each arrival.
        /// </summary>
        private INavigationParameters _parameters;

        public DelegateCommand HidePrivacyPolicyCommand { get; }

        public PrivacyPolicyPageViewModel(INavigationService navigationService) : base(navigationService)
        {
            HidePrivacyPolicyCommand = new DelegateCommand(Close);
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            _parameters = parameters;
        }

        private void Close()
        {
            NavigationService.GoBackAsync(_parameters);
        }
    }
}
