/*
 * Menu page whose commands navigate to the individual calculator pages, the Skia demo, or back to
 * the main menu. Each command property builds a new DelegateCommand on every read, wrapping an
 * async lambda that awaits one navigation.
 */
using System.Threading.Tasks;
using Prism.Commands;
using Prism.Events;
using Prism.Navigation;
using DalroNia.Resources;
using DalroNia.Services;
using DalroNia.ViewModels.Base;

namespace DalroNia.ViewModels.Calcs
{
    public class CalcMenuPageViewModel : BaseViewModel
    {
        /// <summary>
        /// The lambda becomes the command's Action, so it runs as async void and no caller awaits
        /// the navigation.
        /// </summary>
        public DelegateCommand HomeCommand => new((async () => await Home()));
        public DelegateCommand SkiaCommand => new((async () => await SkiaDemo()));
        public DelegateCommand PdaCommand => new((async () => await PdaCalc()));
        public DelegateCommand AdpCommand => new((async () => await AdpCalc()));
        public DelegateCommand McuCommand => new((async () => await McuCalc()));

        public CalcMenuPageViewModel(
            INavigationService navigationService,
            IDeviceBannerService deviceBannerService,
            IEventAggregator eventAggregator,
            IOrientationService orientationService)
            : base(navigationService, deviceBannerService, eventAggregator, orientationService)
        {
            Title = AppResources.CalcMenuPageTitle;
            BackToMenu = true;
        }

        private async Task Home()
        {
            // A multi-segment path, so Prism builds the master-detail page, its NavigationPage and
            // MenuPage in one navigation.
            await NavigationService.NavigateAsync($"MainMasterDetailPage/NavigationPage/MenuPage");
        }

        private async Task SkiaDemo()
        {
            // Page names must match the keys registered for navigation, or NavigateAsync cannot
            // resolve them.
            await NavigationService.NavigateAsync($"SkiaDemoPage");
        }

        private async Task PdaCalc()
        {
            await NavigationService.NavigateAsync($"PdaCalcPage");
        }

        private async Task AdpCalc()
        {
            await NavigationService.NavigateAsync($"AdpCalcPage");
        }

        private async Task McuCalc()
        {
            await NavigationService.NavigateAsync($"McuCalcPage");
        }
    }
}
