/*
 * Minimal view model for the main page; it only sets the title on top of the shared base.
 */
using Prism.Events;
using Prism.Navigation;
using DalroNia.Services;
using DalroNia.ViewModels.Base;

namespace DalroNia.ViewModels
{
    public class MainPageViewModel : BaseViewModel
    {
        public MainPageViewModel(INavigationService navigationService, IDeviceBannerService deviceBannerService, IEventAggregator eventAggregator, IOrientationService orientationService)
            : base(navigationService, deviceBannerService, eventAggregator, orientationService)
        {
            Title = "Main Page";
        }
    }
}
