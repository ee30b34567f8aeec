/*
 * Base for Prism view models that carry a bindable Title and the injected navigation service.
 * Prism's navigation and destroy callbacks are empty virtual methods, so subclasses override only
 * the ones they need, as LoggingPopupViewModel does with OnNavigatedTo.
 */
using Prism.Mvvm;
using Prism.Navigation;

namespace DalroNia.ViewModels
{
    public class ViewModelBase : BindableBase, INavigationAware, IDestructible
    {
        private string _title;

        /// <summary>
        /// Set once by the constructor; the private setter keeps subclasses from replacing it.
        /// </summary>
        protected INavigationService NavigationService { get; private set; }

        public string Title
        {
            get => _title;
            set => SetProperty(ref _title, value);
        }

        public ViewModelBase(INavigationService navigationService)
        {
            NavigationService = navigationService;
        }

        public virtual void OnNavigatedFrom(INavigationParameters parameters)
        {
        }

        public virtual void OnNavigatedTo(INavigationParameters parameters)
        {
        }

        public virtual void OnNavigatingTo(INavigationParameters parameters)
        {
        }

        public virtual void Destroy()
        {
        }
    }
}
