/*
 * Hosts the master-detail shell: it listens for MasterNavigateEvent and navigates to the page name
 * each event carries, stops listening when destroyed, and sends the back button to the menu page.
 */
using Prism.Events;
using Prism.Navigation;
using DalroNia.Events;
using DalroNia.Services;
using DalroNia.ViewModels.Base;

namespace DalroNia.ViewModels
{
    public class MainMasterDetailPageViewModel : BaseViewModel
    {
        private bool _isPresented;

        public bool IsPresented
        {
            get => _isPresented;
            set => SetProperty(ref _isPresented, value);
        }

        public MainMasterDetailPageViewModel(INavigationService navigationService, IEventAggregator eventAggregator, IDeviceBannerService deviceBannerService, IOrientationService orientationService)
            : base(navigationService, deviceBannerService, eventAggregator, orientationService)
        {
            _eventAggregator.GetEvent<MasterNavigateEvent>().Subscribe(HandleAction);
        }

        private void HandleAction(string page)
        {
            NavigationService.NavigateAsync(page);
        }

        public override void Destroy()
        {
            // Unsubscribing before base cleanup stops the aggregator calling HandleAction on a
            // destroyed view model.
            _eventAggregator.GetEvent<MasterNavigateEvent>().Unsubscribe(HandleAction);

            base.Destroy();
        }

        public override void OnBackButtonPressed()
        {
            // The leading slash makes this absolute navigation, replacing the stack with the menu
            // page.
            NavigationService.NavigateAsync("/NavigationPage/MenuPage");
        }
    }
}
