/*
 * Edits app preferences and holds them as pending copies until Save. These are the pressure and
 * temperature units, gas, language, timeout, device-unit override, natural gas, barometer use and
 * an ambient temperature. LoadData copies each stored preference into backing fields without using
 * the setters, so loading never marks the page as changed; the public setters raise notifications
 * and set HasChanges. Save writes the values back, asks for confirmation only before a language
 * change and publishes ChangeLanguageEvent once confirmed. Cancel reloads from preferences and
 * clears the flags. The owned BarometerViewModel is enabled when the page is shown with the
 * barometer option on, and disabled when the page is left.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Prism.Commands;
using Prism.Events;
using Prism.Navigation;
using Prism.Services;
using DalroNia.Events;
using DalroNia.Models;
using DalroNia.Resources;
using DalroNia.Services;
using DalroNia.ViewModels.Base;
using DalroNia.ViewModels.Calcs;
using Xamarin.Forms;

namespace DalroNia.ViewModels
{
    public class SettingsPageViewModel : BaseViewModel
    {
        #region --- Fields ---

        private readonly IPreferencesService _preferenceService;
        private readonly IPageDialogService _dialogService;
        private readonly IAppVersion _appVersion;

        /// <summary>
        /// Becomes true once any setting is edited after the last load or save; Save and Cancel
        /// clear it.
        /// </summary>
        private bool _hasChanges;
        /// <summary>
        /// Tracked apart from HasChanges so that Save prompts about the language only when that
        /// selection was touched.
        /// </summary>
        private bool _languageChanged;
        private GasViewModel _selectedGas;
        private TemperatureUnitViewModel _selectedTemperatureUnit;
        private PressureUnitViewModel _selectedPressureUnit;
        private LanguageViewModel _selectedLanguage;
        private TimeoutViewModel _selectedTimeout;
        private bool _overrideDeviceUnits;
        private bool _naturalGas;
        private bool _useDeviceBarometer;
        private double _ambientValue;
        private bool _isAmbientInvalid;

        #endregion

        #region --- Properties ---

        /// <summary>
        /// The option lists are built once per view model. Selections must be items of these lists,
        /// which LoadData matches by Id, or by Seconds for timeouts.
        /// </summary>
        public List<GasViewModel> Gases { get; } = Collections.GetGases();

        public List<PressureUnitViewModel> PressureUnits { get; } = Collections.GetPressureUnits();

        public List<TemperatureUnitViewModel> TemperatureUnits { get; } = Collections.GetTemperatureUnits();

        public List<LanguageViewModel> Languages { get; } = Collections.GetLanguages();

        public List<TimeoutViewModel> Timeouts { get; } = Collections.GetTimeouts();

        public BarometerViewModel BarometerViewModel { get; }

        /// <summary>
        /// Fetched from IAppVersion on every read.
        /// </summary>
        public string VersionNumber => _appVersion.GetVersion();

        public bool HasChanges
        {
            get => _hasChanges;
            set
            {
                if (_hasChanges == value) return;
                _hasChanges = value;
                RaisePropertyChanged();
            }
        }

        public bool OverrideDeviceUnits
        {
            get => _overrideDeviceUnits;
            set
            {
                if (_overrideDeviceUnits == value) return;
                _overrideDeviceUnits = value;
                RaisePropertyChanged();
                HasChanges = true;
            }
        }

        public bool NaturalGas
        {
            get => _naturalGas;
            set
            {
                if (_naturalGas == value) return;
                _naturalGas = value;
                RaisePropertyChanged();
                HasChanges = true;
            }
        }

        public bool UseDeviceBarometer
        {
            get => _useDeviceBarometer;

            set
            {
                if (_useDeviceBarometer == value) return;

                // Turning the barometer on only sticks if Enable succeeds. On failure the switch
                // stays off and HasChanges keeps any earlier unsaved change.
                if (value)
                {
                    var valid = BarometerViewModel.Enable(overridePreferences: true);
                    _useDeviceBarometer = valid;
                    HasChanges |= valid;
                }
                else
                {
                    // Turning the barometer off always counts as a change. Turning it on counts
                    // only when Enable succeeds.
                    BarometerViewModel.Disable(overridePreferences: true);
                    _useDeviceBarometer = false;
                    HasChanges = true;
                }

                RaisePropertyChanged();
            }
        }

        public GasViewModel SelectedGas
        {
            get => _selectedGas;
            set
            {
                if (_selectedGas == value) return;
                _selectedGas = value;
                RaisePropertyChanged();
                HasChanges = true;
            }
        }

        public PressureUnitViewModel SelectedPressureUnit
        {
            get => _selectedPressureUnit;
            set
            {
                if (_selectedPressureUnit == value) return;
                _selectedPressureUnit = value;
                RaisePropertyChanged();
                HasChanges = true;
            }
        }

        public TemperatureUnitViewModel SelectedTemperatureUnit
        {
            get => _selectedTemperatureUnit;
            set
            {
                if (_selectedTemperatureUnit == value) return;
                _selectedTemperatureUnit = value;
                RaisePropertyChanged();
                // AmbientText depends on the selected unit, so it is refreshed too. The stored
                // Celsius value stays as it is, and only its displayed form is recomputed.
                RaisePropertyChanged(nameof(AmbientText));
                HasChanges = true;
            }
        }

        public LanguageViewModel SelectedLanguage
        {
            get => _selectedLanguage;
            set
            {
                if (_selectedLanguage == value) return;
                _selectedLanguage = value;
                RaisePropertyChanged();
                HasChanges = true;
                // Marks the language for the confirmation prompt in Save. The flag stays set until
                // Save or Cancel clears it.
                _languageChanged = true;
            }
        }

        public TimeoutViewModel SelectedTimeout
        {
            get => _selectedTimeout;
            set
            {
                if (_selectedTimeout == value) return;
                _selectedTimeout = value;
                RaisePropertyChanged();
                HasChanges = true;
            }
        }

        public double AmbientValue
        {
            get => _ambientValue;
            set
            {
                // double.Epsilon is the smallest positive double, so this returns early only when
                // the two values are exactly equal. Any other difference counts as a change.
                if (Math.Abs(_ambientValue - value) < double.Epsilon) return;
                _ambientValue = value;
                // AmbientText is notified because it is derived from this value. No notification
                // is raised under AmbientValue's own name.
                RaisePropertyChanged(nameof(AmbientText));
                HasChanges = true;
            }
        }

        /// <summary>
        /// The value is stored in Celsius and shown in the selected unit with one decimal. Text
        /// that does not parse marks the entry invalid and the old value is kept.
        /// </summary>
        public string AmbientText
        {
            // Converts the Celsius value into the selected unit and formats it with one decimal in
            // the current culture; for example, a converted 21.04 shows as "21.0".
            // _selectedTemperatureUnit must be non-null, which LoadData ensures as long as
            // TemperatureUnits is not empty.
            get => Conversions.FromCelsius(_ambientValue, _selectedTemperatureUnit.Id).ToString("0.0");
            set
            {
                // double.TryParse uses the current culture, the same culture the getter formats
                // with. Text that fails to parse sets the invalid flag and leaves the stored value
                // untouched.
                IsAmbientInvalid = !double.TryParse(value, out var result);
                if (!IsAmbientInvalid)
                {
                    // The typed number is read as a value in the selected unit and converted back
                    // to Celsius before it is stored. Going through AmbientValue also sets
                    // HasChanges.
                    AmbientValue = Conversions.ToCelsius(result, _selectedTemperatureUnit.Id);
                }
            }
        }

        public bool IsAmbientInvalid
        {
            get => _isAmbientInvalid;
            set
            {
                // SetProperty notifies IsAmbientInvalid only when the value changes, but
                // AmbientTextColor is notified on every set.
                SetProperty(ref _isAmbientInvalid, value);
                RaisePropertyChanged(nameof(AmbientTextColor));
            }
        }

        public Color AmbientTextColor => IsAmbientInvalid ? Color.Red : Color.Black;

        #endregion

        #region --- Commands ---

        /// <summary>
        /// A new command is created each time this property is read.
        /// </summary>
        public DelegateCommand SaveCommand => new DelegateCommand(async () => await Save());

        public DelegateCommand CancelCommand => new DelegateCommand(Cancel);

        #endregion

        #region --- Constructor ---

        public SettingsPageViewModel(INavigationService navigationService,
            IPreferencesService preferenceService,
            IPageDialogService dialogService,
            IEventAggregator eventAggregator,
            IAppVersion appVersion,
            IDeviceBannerService deviceBannerService,
            IOrientationService orientationService)
            : base(navigationService, deviceBannerService, eventAggregator, orientationService)
        {
            _preferenceService = preferenceService;
            _dialogService = dialogService;
            _appVersion = appVersion;

            // Each page instance owns its own BarometerViewModel, built on the same preference
            // service.
            BarometerViewModel = new BarometerViewModel(_preferenceService);

            BackToMenu = true;

            // Runs after the services are assigned, because LoadData reads every stored
            // preference.
            LoadData();
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            // Checks the field, so the barometer restarts whenever the page is shown with the
            // option on, whether that state is saved or still pending. Enable's result is not used
            // here.
            if (_useDeviceBarometer)
            {
                BarometerViewModel.Enable(overridePreferences: true);
            }
        }

        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
            base.OnNavigatedFrom(parameters);
            // Stopped on every departure, even while an unsaved barometer change is pending.
            BarometerViewModel.Disable(overridePreferences: true);
        }

        #endregion

        #region --- Private Methods ---

        private void LoadData()
        {
            // When the stored Id matches no item, the first item is used instead. With an empty
            // list the selection becomes null, and Save then skips writing that preference.
            _selectedPressureUnit = PressureUnits.FirstOrDefault(du => du.Id == _preferenceService.PressureUnit)
                                    ?? PressureUnits.FirstOrDefault();
            RaisePropertyChanged(nameof(SelectedPressureUnit));

            _selectedTemperatureUnit =
                TemperatureUnits.FirstOrDefault(du => du.Id == _preferenceService.TemperatureUnit)
                ?? TemperatureUnits.FirstOrDefault();
            RaisePropertyChanged(nameof(SelectedTemperatureUnit));

            _selectedGas = Gases.FirstOrDefault(du => du.Id == _preferenceService.Gas)
                           ?? Gases.FirstOrDefault();
            RaisePropertyChanged(nameof(SelectedGas));

            _selectedLanguage = Languages.FirstOrDefault(l => l.Id == _preferenceService.CultureName)
                                ?? Languages.FirstOrDefault();
            RaisePropertyChanged(nameof(SelectedLanguage));

            _selectedTimeout = Timeouts.FirstOrDefault(t => t.Seconds == _preferenceService.TimeoutSeconds)
                               ?? Timeouts.FirstOrDefault();
            RaisePropertyChanged(nameof(SelectedTimeout));

            _overrideDeviceUnits = _preferenceService.OverrideDeviceUnits;
            RaisePropertyChanged(nameof(OverrideDeviceUnits));

            _naturalGas = _preferenceService.NaturalGas;
            RaisePropertyChanged(nameof(NaturalGas));

            _useDeviceBarometer = _preferenceService.UseDeviceBarometer;
            RaisePropertyChanged(nameof(UseDeviceBarometer));

            _ambientValue = _preferenceService.AmbientTemperature;
            // Notifies AmbientText rather than AmbientValue, because the text combines this value
            // with the temperature unit loaded above.
            RaisePropertyChanged(nameof(AmbientText));
        }

        private void Cancel()
        {
            // LoadData writes fields directly and never touches HasChanges, so both flags are
            // cleared here afterwards.
            LoadData();
            HasChanges = false;
            _languageChanged = false;
        }

        private async Task Save()
        {
            if (_selectedPressureUnit != null)
            {
                _preferenceService.PressureUnit = _selectedPressureUnit.Id;
            }

            if (_selectedTemperatureUnit != null)
            {
                _preferenceService.TemperatureUnit = _selectedTemperatureUnit.Id;
            }

            if (_selectedGas != null)
            {
                _preferenceService.Gas = _selectedGas.Id;
            }

            // The culture is saved only when the user confirms the warning alert. If the user
            // declines, CultureName stays as it was, while the other settings below are still
            // written and _languageChanged is cleared at the end.
            if (_languageChanged && _selectedLanguage != null)
            {
                var shouldContinue =
                    await _dialogService.DisplayAlertAsync(string.Empty,
                        AppResources.ChangeLanguageWarning, AppResources.OkLabel,
                        AppResources.CancelLabel);

                if (shouldContinue)
                {
                    _preferenceService.CultureName = _selectedLanguage.Id;
                    // Subscribers receive the new culture Id only after it has been stored in
                    // preferences.
                    _eventAggregator.GetEvent<ChangeLanguageEvent>()
                        .Publish(_selectedLanguage.Id);
                }
            }

            if (_selectedTimeout != null)
            {
                _preferenceService.TimeoutSeconds = _selectedTimeout.Seconds;
            }

            // These four values cannot be null and are written every time Save runs.
            _preferenceService.OverrideDeviceUnits = _overrideDeviceUnits;
            _preferenceService.NaturalGas = _naturalGas;
            _preferenceService.UseDeviceBarometer = _useDeviceBarometer;
            _preferenceService.AmbientTemperature = _ambientValue;
            
            HasChanges = false;
            _languageChanged = false;
        }

        #endregion
    }
}
