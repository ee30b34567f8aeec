using System;
using DalroNia.Services;
using Prism;
using Prism.DryIoc;
using Prism.Events;
using Prism.Ioc;
using Prism.Navigation;
using DalroNia.Services.Recorder;
using System.Globalization;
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
        /// True only when the parameterless constructor passed a null initializer.
        /// </summary>
        public bool IsDesignTime => PlatformInitializer == null;

        public App() : this(null) { }

        public App(IPlatformInitializer initializer) : base(initializer) { }

        private void SetCulture()
        {
            CultureInfo.DefaultThreadCurrentUICulture = new CultureInfo(_preferencesService.CultureName);
        }

        /// <summary>
        /// Async void: an exception thrown while navigating cannot be caught by the caller.
        /// </summary>
        protected override async void OnInitialized()
        {
            // Loads the app-wide styles and templates before any page is shown.
            InitializeComponent();

            await SetStartPage();
        }

        private async void RefreshCulture(string obj)
        {
            await SetStartPage();
        }

        private async System.Threading.Tasks.Task SetStartPage()
        {
            // Either flag is enough to go to the menu.
            if (_preferencesService.HasRegistered || _preferencesService.SkipRegistration)
            {
                // The leading slash makes this an absolute route, so the start page is reset.
                await NavigationService.NavigateAsync("/NavigationPage/MenuPage");
            }
            else
            {
                var param = new NavigationParameters();
                param.Add("InitialPage", true);
                await NavigationService.NavigateAsync("RegisterPage", param);
            }

            // Stored in UTC, and only after navigation has finished.
            _preferencesService.LastLaunchTime = DateTime.UtcNow;
        }
    }
}
