/*
 * Sets up a Prism application on Xamarin.Forms with DryIoc: it registers services and navigable
 * pages, then resolves the preferences service and event aggregator and navigates to a start page.
 * The start page depends on registration flags held in preferences. A language-change event
 * reapplies the saved culture and runs the same start navigation again. Prism calls RegisterTypes
 * before OnInitialized, so the resolutions in OnInitialized find their registrations.
 */
using System;
using DalroNia.Device.Services;
using DalroNia.Events;
using DalroNia.Services;
using DalroNia.Views;
using DalroNia.Views.Calcs;
using DalroNia.Views.Device;
using DalroNia.Views.Popups;
using Prism;
using Prism.DryIoc;
using Prism.Events;
using Prism.Ioc;
using Prism.Navigation;
using System.Globalization;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DalroNia
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class App : PrismApplication
    {
        private IPreferencesService _preferencesService;
        private IEventAggregator _eventAggregator;

        /// <summary>
        /// True when the parameterless constructor was used, since it passes a null platform
        /// initializer.
        /// </summary>
        public bool IsDesignTime => PlatformInitializer == null;

        public App() : this(null) { }

        public App(IPlatformInitializer initializer) : base(initializer) { }

        private void SetCulture()
        {
            // Only the UI culture, used for resource lookup, is set here; CurrentCulture, which
            // governs number and date formatting, is left unchanged.
            CultureInfo.DefaultThreadCurrentUICulture = new CultureInfo(_preferencesService.CultureName);
        }

        /// <summary>
        /// Being async void, any exception thrown by the navigation cannot be awaited or caught by
        /// the caller.
        /// </summary>
        protected override async void OnInitialized()
        {
            InitializeComponent();

            // Both fields must be assigned before SetStartPage runs, because it reads
            // _preferencesService.
            _preferencesService = Container.Resolve<IPreferencesService>();
            _eventAggregator = Container.Resolve<IEventAggregator>();
            _eventAggregator.GetEvent<ChangeLanguageEvent>().Subscribe(RefreshCulture);

            await SetStartPage();
        }

        /// <summary>
        /// The argument is ignored; it applies the saved culture and rebuilds the start page.
        /// </summary>
        private async void RefreshCulture(string obj)
        {
            SetCulture();
            await SetStartPage();
        }

        private async Task SetStartPage()
        {
            // Either flag is enough to go straight to the menu.
            if (_preferencesService.HasRegistered || _preferencesService.SkipRegistration)
            {
                // The leading slash makes this an absolute navigation, so the existing page stack
                // is replaced rather than pushed onto.
                await NavigationService.NavigateAsync("/NavigationPage/MenuPage");
            }
            else
            {
                var param = new NavigationParameters();
                param.Add("InitialPage", true);
                // Unlike the menu path, this is a relative navigation with no leading slash.
                await NavigationService.NavigateAsync("RegisterPage", param);
            }

            // Set after navigation completes, and again on each language change because
            // RefreshCulture also calls this method.
            _preferencesService.LastLaunchTime = DateTime.UtcNow;
        }

        protected override void RegisterTypes(IContainerRegistry containerRegistry)
        {
            // Only this service is a singleton; the other services are transient, so each resolve
            // creates a new instance.
            containerRegistry.RegisterSingleton<IDeviceBannerService, DeviceBannerService>();
            containerRegistry.Register<IPreferencesService, PreferencesService>();
            containerRegistry.Register<IStorageService, StorageService>();
            containerRegistry.Register<IProfileService, ProfileService>();
            containerRegistry.Register<IDiagnosticsService, DiagnosticsService>();
            containerRegistry.Register<IReportsService, ReportsService>();

            // Pages are registered under their type names, which the navigation strings in
            // SetStartPage use as keys.
            containerRegistry.RegisterForNavigation<NavigationPage>();
            containerRegistry.RegisterForNavigation<MainMasterDetailPage>();
            containerRegistry.RegisterForNavigation<MenuPage>();
            containerRegistry.RegisterForNavigation<RegisterPage>();
            containerRegistry.RegisterForNavigation<PrivacyPolicyPage>();
            containerRegistry.RegisterForNavigation<SettingsPage>();
            containerRegistry.RegisterForNavigation<ContactPage>();
            containerRegistry.RegisterForNavigation<PdaSchemaPage>();
            containerRegistry.RegisterForNavigation<AdpSchemaPage>();
            containerRegistry.RegisterForNavigation<McuSchemaPage>();
            containerRegistry.RegisterForNavigation<TemperaturePopup>();
            containerRegistry.RegisterForNavigation<PressurePopup>();
            containerRegistry.RegisterForNavigation<McuPopup>();
            containerRegistry.RegisterForNavigation<PercentRhPopup>();
            containerRegistry.RegisterForNavigation<PpmWPopup>();
            containerRegistry.RegisterForNavigation<ConnectPage>();
            containerRegistry.RegisterForNavigation<DevicePage>();
            containerRegistry.RegisterForNavigation<GraphPage>();
            containerRegistry.RegisterForNavigation<ReportsPage>();
            containerRegistry.RegisterForNavigation<ReportPopup>();
            containerRegistry.RegisterForNavigation<ReportViewPopup>();
        }
    }
}
