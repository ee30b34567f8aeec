/*
 * Backs the contact page: two pairs of visibility flags where each setter also notifies its
 * inverse, open-or-closed text worked out from UK local time on every read, and commands that open
 * the browser, phone dialler, email composer and privacy policy page. The dialler path catches
 * failures and shows an alert instead, while the browser and email paths simply await the platform
 * call.
 */
using Prism.Commands;
using Prism.Events;
using Prism.Navigation;
using Prism.Services;
using DalroNia.Services;
using DalroNia.ViewModels.Base;
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;
using DalroNia.Resources;
using Device = Xamarin.Forms.Device;

namespace DalroNia.ViewModels
{
    public class ContactPageViewModel : BaseViewModel
    {
        private const string DraderexUrl = "https://www.company.example";
        private const string DraderexPhone = "+441000000000";
        private const string DraderexEmail = "info@company.example";

        /// <summary>
        /// Address starts shown, so the map starts hidden; IsMapVisible is always the inverse of
        /// this field.
        /// </summary>
        private bool _isAddressVisible = true;
        private bool _isOpeningTimesVisible;
        private readonly IPageDialogService _dialogService;

        public bool IsMapVisible => !IsAddressVisible;

        public bool IsAddressVisible
        {
            get => _isAddressVisible;
            set
            {
                // Equal values return early so no change notification fires.
                if (_isAddressVisible == value)
                {
                    return;
                }

                _isAddressVisible = value;

                // Both names are raised because IsMapVisible is derived from this field; without
                // the second notification a bound map view would keep its old state.
                RaisePropertyChanged(nameof(IsAddressVisible));
                RaisePropertyChanged(nameof(IsMapVisible));
            }
        }

        public bool IsOpeningTimesHidden => !IsOpeningTimesVisible;

        public bool IsOpeningTimesVisible
        {
            get => _isOpeningTimesVisible;
            set
            {
                if (_isOpeningTimesVisible == value)
                {
                    return;
                }

                _isOpeningTimesVisible = value;

                // IsOpeningTimesHidden is derived from this field, so it must be notified here as
                // well.
                RaisePropertyChanged(nameof(IsOpeningTimesVisible));
                RaisePropertyChanged(nameof(IsOpeningTimesHidden));
            }
        }

        public string OpeningHoursToday
        {
            get
            {
                // Current UTC is converted to London local time, so the result follows UK clock
                // changes whatever zone the device is in.
                var ukTimeZone = TimeZoneInfo.FindSystemTimeZoneById("Europe/London");
                var date = TimeZoneInfo.ConvertTimeFromUtc(DateTime.UtcNow, ukTimeZone);

                // Saturday and Sunday count as closed all day.
                if (date.DayOfWeek == DayOfWeek.Saturday || date.DayOfWeek == DayOfWeek.Sunday)
                {
                    return AppResources.ClosedMessage;
                }

                // Weekdays are open from 08:30 to 17:30 inclusive; for example Tuesday 17:30:00
                // gives OpenMessage, while 17:30:01 gives ClosedMessage.
                var start = new DateTime(date.Year, date.Month, date.Day, 8, 30, 0);
                var end = new DateTime(date.Year, date.Month, date.Day, 17, 30, 0);

                return date >= start && date <= end ? AppResources.OpenMessage : AppResources.ClosedMessage;
            }
        }

        public DelegateCommand LaunchBrowserCommand => new DelegateCommand(async () => { await LaunchBrowser(); });

        public DelegateCommand LaunchDiallerCommand => new DelegateCommand(LaunchDialler);

        public DelegateCommand LaunchEmailCommand => new DelegateCommand(async () => { await LaunchEmail(); });

        public DelegateCommand ShowPrivacyPolicyCommand => new DelegateCommand(ShowPrivacyPolicy);

        public ContactPageViewModel(INavigationService navigationService, IPageDialogService dialogService, IDeviceBannerService deviceBannerService, IEventAggregator eventAggregator, IOrientationService orientationService)
            : base(navigationService, deviceBannerService, eventAggregator, orientationService)
        {
            _dialogService = dialogService;
            BackToMenu = true;
        }

        private async Task LaunchBrowser()
        {
            await Browser.OpenAsync(new Uri(DraderexUrl));
        }

        /// <summary>
        /// An unsupported device gets one warning, and any other failure while opening the dialler
        /// gets a different one.
        /// </summary>
        private void LaunchDialler()
        {
            try
            {
                PhoneDialer.Open(DraderexPhone);
            }
            catch (FeatureNotSupportedException)
            {
                _dialogService.DisplayAlertAsync(string.Empty, AppResources.PhoneDiallerUnavailableWarning, AppResources.OkLabel);
            }
            catch (Exception)
            {
                _dialogService.DisplayAlertAsync(string.Empty, AppResources.PhoneDiallerFaileWarning, AppResources.OkLabel);
            }
        }

        private async Task LaunchEmail()
        {
            // Addressed to the fixed contact address with a localized subject; no body is set.
            var message = new EmailMessage
            {
                To = { DraderexEmail },
                Subject = AppResources.EmailSubject
            };

            await Email.ComposeAsync(message);
        }

        private void ShowPrivacyPolicy()
        {
            // Navigation is started without awaiting, so the command returns before the page
            // appears.
            _ = NavigationService.NavigateAsync("PrivacyPolicyPage");
        }
    }
}
