/*
 * Backs a registration form with four validated text fields, a country picker, privacy and
 * newsletter switches, and commands to register, skip or open the privacy policy. Register first
 * validates every field. It then sends a RegisterRequest holding the form values and device
 * details to the profile service, records success in preferences, shows an alert and navigates.
 * InitialPage comes from the "InitialPage" navigation parameter and decides whether leaving resets
 * navigation to the menu or just goes back; it is also passed on to the privacy policy page.
 * RegisterCommand is enabled only while the policy switch is on and no registration is running.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Prism.Commands;
using Prism.Events;
using Prism.Navigation;
using Prism.Services;
using DalroNia.Models;
using DalroNia.Resources;
using DalroNia.Services;
using DalroNia.Validations;
using DalroNia.ViewModels.Base;
using Xamarin.Essentials;

namespace DalroNia.ViewModels
{
    public class RegisterPageViewModel : BaseViewModel
    {
        #region --- Fields ---

        private readonly IProfileService _profileService;
        private readonly IPageDialogService _dialogService;
        private readonly IPreferencesService _preferencesService;

        private string _errorMessage;
        private string _countryError;
        private bool _privacyPolicyRead;
        private bool _optInNewsletter;
        private CountryViewModel _selectedCountry;
        private bool _isBusy;
        private bool _initialPage;

        #endregion

        #region --- Commands ---

        /// <summary>
        /// Each read of these command properties builds a new DelegateCommand. Each one runs the
        /// rules of a single field, so that field is checked on its own before the whole form is
        /// submitted.
        /// </summary>
        public DelegateCommand ValidateFirstNameCommand =>
            new DelegateCommand(() => FirstName.Validate());

        public DelegateCommand ValidateLastNameCommand =>
            new DelegateCommand(() => LastName.Validate());

        public DelegateCommand ValidateEmailCommand =>
            new DelegateCommand(() => Email.Validate());

        public DelegateCommand ValidateCompanyCommand =>
            new DelegateCommand(() => Company.Validate());

        public DelegateCommand ShowPrivacyPolicyCommand =>
            new DelegateCommand(ShowPrivacyPolicy);

        /// <summary>
        /// Created once in the constructor, so RaiseCanExecuteChanged reaches the same instance the
        /// view is bound to.
        /// </summary>
        public DelegateCommand RegisterCommand { get; }

        public DelegateCommand SkipCommand { get; }

        #endregion

        #region --- Properties ---

        public ValidatableObject<string> FirstName { get; } = new ValidatableObject<string>();

        public ValidatableObject<string> LastName { get; } = new ValidatableObject<string>();

        public ValidatableObject<string> Email { get; } = new ValidatableObject<string>();

        public ValidatableObject<string> Company { get; } = new ValidatableObject<string>();

        /// <summary>
        /// Begins with a placeholder entry whose Id is null, inserted in the constructor ahead of
        /// the entries from Collections.GetCountries.
        /// </summary>
        public List<CountryViewModel> Countries { get; }

        public bool InitialPage
        {
            get => _initialPage;
            set
            {
                if (_initialPage == value)
                {
                    return;
                }
                _initialPage = value;
                RaisePropertyChanged();
            }
        }

        public string ErrorMessage
        {
            get => _errorMessage;
            set
            {
                if (_errorMessage == value)
                {
                    return;
                }
                _errorMessage = value;
                RaisePropertyChanged();
            }
        }

        public string CountryError
        {
            get => _countryError;
            set
            {
                if (_countryError == value)
                {
                    return;
                }
                _countryError = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// This setter raises no PropertyChanged, unlike the error and busy properties. It only
        /// asks RegisterCommand to re-query whether it can run.
        /// </summary>
        public CountryViewModel SelectedCountry
        {
            get => _selectedCountry;
            set
            {
                if (_selectedCountry == value)
                {
                    return;
                }

                _selectedCountry = value;
                RegisterCommand.RaiseCanExecuteChanged();
            }
        }

        public bool PrivacyPolicyRead
        {
            get => _privacyPolicyRead;
            set
            {
                if (_privacyPolicyRead == value)
                {
                    return;
                }

                _privacyPolicyRead = value;
                RegisterCommand.RaiseCanExecuteChanged();
            }
        }

        public bool OptInNewsletter
        {
            get => _optInNewsletter;
            set
            {
                if (_optInNewsletter == value)
                {
                    return;
                }

                _optInNewsletter = value;
            }
        }

        /// <summary>
        /// True while the register request is awaited. RegisterCommand's can-execute check reads
        /// it, so toggling it disables and then re-enables the command.
        /// </summary>
        public bool IsBusy
        {
            get => _isBusy;
            set
            {
                if (_isBusy == value)
                {
                    return;
                }

                _isBusy = value;
                RaisePropertyChanged();
                RegisterCommand.RaiseCanExecuteChanged();
            }
        }

        #endregion

        #region --- Constructor ---

        public RegisterPageViewModel(INavigationService navigationService,
            IProfileService profileService,
            IPageDialogService dialogService,
            IDeviceBannerService deviceBannerService,
            IEventAggregator eventAggregator,
            IPreferencesService preferencesService,
            IOrientationService orientationService)
            : base(navigationService, deviceBannerService, eventAggregator, orientationService)
        {
            Title = AppResources.RegisterTitle;

            _profileService = profileService;
            _dialogService = dialogService;
            _preferencesService = preferencesService;

            BackToMenu = true;

            // Must be assigned before SelectedCountry is set below, because that setter calls
            // RegisterCommand.RaiseCanExecuteChanged and would throw on a null command.
            RegisterCommand = new DelegateCommand(async () => await Register(),
                () => PrivacyPolicyRead && !IsBusy);
            SkipCommand = new DelegateCommand(async () => await Skip());

            Countries = Collections.GetCountries();
            // The placeholder becomes the default choice. Validate treats its null Id as no
            // country picked, so leaving it selected produces the country error.
            Countries.Insert(0, new CountryViewModel { Name = "Country", Id = null });

            SelectedCountry = Countries.First();

            SetValidations();
        }

        /// <summary>
        /// The flag is only ever switched on here. Null parameters, a missing key or a false value
        /// leave InitialPage unchanged.
        /// </summary>
        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            if (parameters != null
                && parameters.ContainsKey("InitialPage")
                && (bool)parameters["InitialPage"])
            {
                InitialPage = true;
            }
            base.OnNavigatedTo(parameters);
        }

        #endregion

        #region --- Private Methods ---

        /// <summary>
        /// Adds one rule to each text field. The country has no rule object and is checked directly
        /// in Validate instead.
        /// </summary>
        private void SetValidations()
        {
            FirstName.Validations.Add(new IsNotNullOrEmptyRule<string>
                { ValidationMessage = "A first name is required." });

            LastName.Validations.Add(new IsNotNullOrEmptyRule<string>
                { ValidationMessage = "A last name is required." });

            Email.Validations.Add(new IsEmailRule<string>
                { ValidationMessage = "A valid email is required." });

            Company.Validations.Add(new IsNotNullOrEmptyRule<string>
                { ValidationMessage = "A company name is required." });
        }

        private bool Validate()
        {
            var isFirstNameValid = FirstName.Validate();
            var isLastNameValid = LastName.Validate();
            var isEmailValid = Email.Validate();
            var isCompanyValid = Company.Validate();

            // The null-conditional makes a null SelectedCountry count as invalid, just like the
            // placeholder.
            var isCountryValid = SelectedCountry?.Id != null;
            CountryError = isCountryValid ? null : "Please pick a country";

            // Every field is validated on its own line above, so each one updates its error state
            // even when an earlier one fails. The result is true only if all five checks pass.
            return isFirstNameValid & isLastNameValid & isEmailValid & isCompanyValid & isCountryValid;
        }

        private async Task Register()
        {
            if (!Validate())
            {
                return;
            }

            // Set only after validation passes, so a rejected form never disables the command.
            IsBusy = true;

            // SelectedCountry.Id is non-null here because Validate required it.
            var request = new RegisterRequest
            {
                FirstName = FirstName.Value,
                LastName = LastName.Value,
                Email = Email.Value,
                Company = Company.Value,
                Country = SelectedCountry.Id,
                OptedInToNewsletter = OptInNewsletter,
                DeviceModel = DeviceInfo.Model,
                DeviceManufacturer = DeviceInfo.Manufacturer,
                DeviceVersionString = DeviceInfo.VersionString,
                DevicePlatform = DeviceInfo.Platform.ToString()
            };

            var success = await _profileService.Register(request);
            // Cleared before the result is checked, so the command is enabled again whether
            // registration succeeded or failed.
            IsBusy = false;

            if (!success)
            {
                // On failure the user stays on the form with ErrorMessage set, and nothing is
                // saved or navigated.
                ErrorMessage = AppResources.RegistrationFailedMessage;
                return;
            }

            // Recorded only after the service reports success, and before the confirmation alert
            // is shown.
            _preferencesService.HasRegistered = true;

            await _dialogService.DisplayAlertAsync(AppResources.RegisterTitle,
                AppResources.RegistrationSuccessMessage,
                AppResources.OkLabel);

            // Navigate to the menu, if the user is at the Initial (Welcome) page
            // Otherwise just go back.
            if (InitialPage)
            {
                // The leading slash makes this an absolute Prism navigation, which replaces the
                // whole stack with a navigation page holding the menu.
                await NavigationService.NavigateAsync("/NavigationPage/MenuPage");
            }
            else
            {
                var parameters = new NavigationParameters
                {
                    { "showReportMenu", true }
                };
                // The previous page receives "showReportMenu" set to true in its navigation
                // parameters.
                await NavigationService.GoBackAsync(parameters);
            }
        }

        /// <summary>
        /// Leaves the page the same way a successful Register does, but sends no request and does
        /// not set HasRegistered.
        /// </summary>
        private async Task Skip()
        {
            if (InitialPage)
            {
                await NavigationService.NavigateAsync("/NavigationPage/MenuPage");
            }
            else
            {
                await NavigationService.GoBackAsync();
            }
        }

        /// <summary>
        /// Forwards the current InitialPage value so the privacy policy page receives the same flag
        /// under the same key.
        /// </summary>
        private async void ShowPrivacyPolicy()
        {
            var parameters = new NavigationParameters
            {
                { "InitialPage", InitialPage }
            };

            await NavigationService.NavigateAsync("PrivacyPolicyPage", parameters);
        }

        #endregion
    }
}
