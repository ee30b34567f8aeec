/*
 * Backs the master menu panel: selecting an item publishes the page name on MasterNavigateEvent,
 * which MainMasterDetailPageViewModel turns into navigation, and the close command publishes
 * CloseMasterEvent. Exit asks the user to confirm before closing the app.
 */
using DalroNia.Events;
using DalroNia.Resources;
using DalroNia.ViewModels.Base;
using Prism.Commands;
using Prism.Events;
using Prism.Navigation;
using Prism.Services;
using DalroNia.Services;
using System.Windows.Input;

namespace DalroNia.ViewModels
{
    public class MainMasterPageViewModel : BaseViewModel
    {
        private readonly IPageDialogService _dialogService;
        private readonly IAppService _appService;
        private readonly IAppVersion _appVersion;

        public ICommand SelectedCommand { get; }

        public ICommand ExitCommand { get; }

        public ICommand CloseCommand { get; }

        /// <summary>
        /// Read from the version service on every access.
        /// </summary>
        public string VersionNumber => _appVersion.GetVersion();

        public MainMasterPageViewModel(INavigationService navigationService, IEventAggregator eventAggregator, IPageDialogService dialogService, IAppService appService, IAppVersion appVersion, IDeviceBannerService deviceBannerService, IOrientationService orientationService)
            : base(navigationService, deviceBannerService, eventAggregator, orientationService)
        {
            _appVersion = appVersion;
            _dialogService = dialogService;
            _appService = appService;

            // Commands are built once here, so bindings keep the same instances.
            SelectedCommand = new DelegateCommand<string>(OnSelected);
            ExitCommand = new DelegateCommand(Exit);
            CloseCommand = new DelegateCommand(Close);
        }

        /// <summary>
        /// The name passes through unchanged; "ContactPage" reaches HandleAction exactly as given.
        /// </summary>
        private void OnSelected(string page)
        {
            _eventAggregator.GetEvent<MasterNavigateEvent>().Publish(page);
        }

        private async void Exit()
        {
            // The app closes only when the user picks Yes; No leaves it running.
            var result = await _dialogService.DisplayAlertAsync(string.Empty, AppResources.AppExitWarning, AppResources.YesLabel, AppResources.NoLabel);

            if (result)
            {
                _appService.CloseApp();
            }
        }

        private void Close()
        {
            _eventAggregator.GetEvent<CloseMasterEvent>().Publish(true);
        }
    }
}
