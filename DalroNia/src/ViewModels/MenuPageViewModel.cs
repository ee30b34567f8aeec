/*
 * Backs the start menu: selecting an item navigates absolutely into the master-detail shell with
 * that page as its detail, and exit asks for confirmation before closing the app.
 */
using DalroNia.Resources;
using DalroNia.ViewModels.Base;
using Prism.Commands;
using Prism.Events;
using Prism.Navigation;
using DalroNia.Services;
using Prism.Services;
using System.Windows.Input;

namespace DalroNia.ViewModels
{
    public class MenuPageViewModel : BaseViewModel
    {
        private readonly IPageDialogService _dialogService;
        private readonly IAppService _appService;

        private readonly IAppVersion _appVersion;
        public ICommand SelectedCommand { get; }

        public ICommand ExitCommand { get; }

        /// <summary>
        /// Read from the version service on each access.
        /// </summary>
        public string VersionNumber => _appVersion.GetVersion();

        public MenuPageViewModel(INavigationService navigationService, IDeviceBannerService deviceBannerService, IEventAggregator eventAggregator, IPageDialogService dialogService, IAppService appService, IOrientationService orientationService, IAppVersion appVersion)
            : base(navigationService, deviceBannerService, eventAggregator, orientationService)
        {
            _dialogService = dialogService;
            _appService = appService;
            _appVersion = appVersion;

            SelectedCommand = new DelegateCommand<string>(OnSelected);
            ExitCommand = new DelegateCommand(Exit);
        }

        private async void OnSelected(string page)
        {
            // Example: page "ContactPage" navigates to "/MainMasterDetailPage/ContactPage",
            // resetting the stack with the shell as root.
            await NavigationService.NavigateAsync("/MainMasterDetailPage/" + page);
        }

        private async void Exit()
        {
            // The app closes only when the user answers Yes.
            var result = await _dialogService.DisplayAlertAsync(string.Empty, AppResources.AppExitWarning, AppResources.YesLabel, AppResources.NoLabel);

            if (result)
            {
                _appService.CloseApp();
            }
        }
    }
}
