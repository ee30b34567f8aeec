// Stand-in for Prism (Prism.Forms): the application base that builds the container and starts navigation.
using Prism.Events;
using Prism.Ioc;
using Prism.Navigation;
using Prism.Services;
using Xamarin.Forms;

namespace Prism
{
    /// <summary>Registers platform-specific services (the Android head passes one to App).</summary>
    public interface IPlatformInitializer
    {
        void RegisterTypes(IContainerRegistry containerRegistry);
    }

    public abstract class PrismApplicationBase : Application
    {
        /// <summary>The running Prism application.</summary>
        public static new PrismApplicationBase Current => Application.Current as PrismApplicationBase;

        /// <summary>
        /// Does the whole start: container, Prism's services, the platform's and the app's
        /// registrations, then OnInitialized.
        /// </summary>
        protected PrismApplicationBase(IPlatformInitializer initializer)
        {
            // Application's constructor has made this instance Application.Current.
            PlatformInitializer = initializer;

            var container = CreateContainerExtension();
            Container = container;

            container.RegisterInstance(typeof(IContainerProvider), container);
            container.RegisterInstance(typeof(Application), this);
            container.RegisterSingleton(typeof(IEventAggregator), typeof(EventAggregator));
            container.RegisterSingleton(typeof(IPageDialogService), typeof(PageDialogService));
            container.Register(typeof(INavigationService), typeof(PageNavigationService));
            NavigationLifecycle.HookPopups();

            initializer?.RegisterTypes(container);
            RegisterTypes(container);

            // Not bound to a page: it acts on whatever page is showing.
            NavigationService = (INavigationService)container.Resolve(typeof(INavigationService));

            OnInitialized();
        }

        protected IPlatformInitializer PlatformInitializer { get; }

        public IContainerProvider Container { get; }

        protected INavigationService NavigationService { get; }

        /// <summary>The container implementation (Prism.DryIoc.PrismApplication supplies one).</summary>
        protected abstract IContainerExtension CreateContainerExtension();

        protected abstract void RegisterTypes(IContainerRegistry containerRegistry);

        protected abstract void OnInitialized();
    }
}
