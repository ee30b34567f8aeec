/*
 * Base view model for pages that share the device banner: its visibility flags and readings are
 * read from and written to the injected banner service, so every page shows the same banner state.
 * Changes the service raises through its PropertyChanged event are re-raised on the view model
 * under the same property names, which keeps bindings current. The constructor and OnNavigatingTo
 * force portrait orientation. Destroy unsubscribes from the service, and must run so the service
 * stops calling into a discarded page.
 */
using System.ComponentModel;
using Prism.Commands;
using Prism.Events;
using Prism.Navigation;
using DalroNia.Events;
using DalroNia.Services;
using Xamarin.Forms;

namespace DalroNia.ViewModels.Base
{
    public class BaseViewModel : ViewModelBase
    {
        /// <summary>
        /// Shared by all pages; the view model holds no banner state of its own.
        /// </summary>
        protected readonly IDeviceBannerService _deviceBannerService;
        protected readonly IEventAggregator _eventAggregator;
        protected readonly IOrientationService _orientationService;

        public bool BackToMenu { get; set; }

        /// <summary>
        /// The setter only writes to the service and raises nothing itself, so the view sees the
        /// change only when the service's event is forwarded.
        /// </summary>
        public bool IsDeviceBannerVisible
        {
            get { return _deviceBannerService.IsDeviceBannerVisible; }
            set { _deviceBannerService.IsDeviceBannerVisible = value; }
        }

        public bool IsDeviceIconVisible
        {
            get { return _deviceBannerService.IsDeviceIconVisible; }
            set { _deviceBannerService.IsDeviceIconVisible = value; }
        }

        public string ReadingAndUnits => _deviceBannerService.ReadingAndUnits;
        public string ReadingFormatted => _deviceBannerService.ReadingFormatted;
        public string UnitsText => _deviceBannerService.UnitsText;
        public byte Battery => _deviceBannerService.Battery;

        public DelegateCommand DeviceBannerCommand { get; }
        public DelegateCommand DeviceIconCommand { get; }
        public DelegateCommand NavigateToDeviceCommand { get; }

        public BaseViewModel(
            INavigationService navigationService,
            IDeviceBannerService deviceBannerService,
            IEventAggregator eventAggregator,
            IOrientationService orientationService)
            : base(navigationService)
        {
            _deviceBannerService = deviceBannerService;
            _eventAggregator = eventAggregator;
            _orientationService = orientationService;
            // Portrait is forced here on construction and again in OnNavigatingTo on each
            // navigation.
            _orientationService.Portrait();

            DeviceBannerCommand = new DelegateCommand(ToggleDeviceBanner);
            DeviceIconCommand = new DelegateCommand(ToggleDeviceIconBanner);
            NavigateToDeviceCommand = new DelegateCommand(NavigateToDevice);

            // Paired with the removal in Destroy.
            _deviceBannerService.PropertyChanged += _deviceBannerService_PropertyChanged;
        }

        private void _deviceBannerService_PropertyChanged(
            object sender,
            PropertyChangedEventArgs e)
        {
            // Matching works because each view model property has the same name as the service
            // property it wraps. Names not listed here are ignored.
            if (e.PropertyName == nameof(IsDeviceBannerVisible))
            {
                RaisePropertyChanged(nameof(IsDeviceBannerVisible));
                return;
            }

            if (e.PropertyName == nameof(IsDeviceIconVisible))
            {
                RaisePropertyChanged(nameof(IsDeviceIconVisible));
                return;
            }

            if (e.PropertyName == nameof(ReadingAndUnits))
            {
                RaisePropertyChanged(nameof(ReadingAndUnits));
                return;
            }

            if (e.PropertyName == nameof(ReadingFormatted))
            {
                RaisePropertyChanged(nameof(ReadingFormatted));
                return;
            }

            if (e.PropertyName == nameof(UnitsText))
            {
                RaisePropertyChanged(nameof(UnitsText));
                return;
            }

            if (e.PropertyName == nameof(Battery))
            {
                RaisePropertyChanged(nameof(Battery));
                return;
            }
        }

        private void ToggleDeviceBanner()
        {
            // Flips the service value, which the service's event then carries back to every
            // subscribed page.
            IsDeviceBannerVisible = !IsDeviceBannerVisible;
        }

        private void ToggleDeviceIconBanner()
        {
            IsDeviceIconVisible = !IsDeviceIconVisible;
        }

        private void NavigateToDevice()
        {
            // Hides the banner before leaving.
            IsDeviceBannerVisible = false;

            // graph page is away from the main page, therefore have to navigate the old school way
            if (GetType().Name == "GraphPageViewModel")
                NavigationService.GoBackAsync();
            else
                NavigationService.NavigateAsync("/MainMasterDetailPage/NavigationPage/DevicePage");

            // Navigation is not awaited, so the menu selection is published while navigation may
            // still be running.
            _eventAggregator.GetEvent<SelectMenuEvent>().Publish("device");
        }

        public virtual void OnNavigatingTo()
        {
            _orientationService.Portrait();
        }

        public virtual void OnNavigatingFrom()
        {
        }

        /// <summary>
        /// Only acts when BackToMenu is set; otherwise the back press is left alone.
        /// </summary>
        public virtual void OnBackButtonPressed()
        {
            if (BackToMenu)
            {
                // Queued onto the UI thread through BeginInvokeOnMainThread, and the absolute URI
                // replaces the stack with the menu page.
                Xamarin.Forms.Device.BeginInvokeOnMainThread(() => { NavigationService.NavigateAsync("/NavigationPage/MenuPage"); });
            }
        }

        public override void Destroy()
        {
            // Unsubscribes before base cleanup so the shared service holds no handler pointing at
            // this instance.
            _deviceBannerService.PropertyChanged -= _deviceBannerService_PropertyChanged;
            base.Destroy();
        }
    }
}
