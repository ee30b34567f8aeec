// Stand-in for Prism (Prism.Core/Prism.Forms, Prism.Mvvm): BindableBase and the view-model locator.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Prism.Common;
using Prism.Navigation;
using Xamarin.Forms;

namespace Prism.Mvvm
{
    public abstract class BindableBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>Sets the field and raises PropertyChanged, only when the value changed.</summary>
        protected virtual bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(storage, value))
                return false;

            storage = value;
            RaisePropertyChanged(propertyName);
            return true;
        }

        protected void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
        }

        protected virtual void OnPropertyChanged(PropertyChangedEventArgs args)
        {
            PropertyChanged?.Invoke(this, args);
        }
    }

    /// <summary>
    /// Sets a view's BindingContext to its view model, built by the container: the type registered with
    /// RegisterForNavigation, else Ns.Views[.Sub].Name → Ns.ViewModels[.Sub].NameViewModel in the view's assembly.
    /// A page's view model gets an INavigationService bound to that page.
    /// </summary>
    public static class ViewModelLocator
    {
        public static readonly BindableProperty AutowireViewModelProperty =
            BindableProperty.CreateAttached("AutowireViewModel", typeof(bool), typeof(ViewModelLocator), false,
                propertyChanged: OnAutowireViewModelChanged);

        private static readonly Dictionary<Type, Type> Registered = new Dictionary<Type, Type>();

        public static bool GetAutowireViewModel(BindableObject bindable) => (bool)bindable.GetValue(AutowireViewModelProperty);

        public static void SetAutowireViewModel(BindableObject bindable, bool value) => bindable.SetValue(AutowireViewModelProperty, value);

        internal static void Register(Type viewType, Type viewModelType)
        {
            lock (Registered)
                Registered[viewType] = viewModelType;
        }

        private static void OnAutowireViewModelChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if ((bool)newValue)
                Autowire(bindable);
        }

        internal static Type FindViewModelType(Type viewType)
        {
            lock (Registered)
            {
                if (Registered.TryGetValue(viewType, out var registered))
                    return registered;
            }

            var viewName = viewType.FullName;
            if (viewName == null || !viewName.Contains(".Views."))
                return null;

            return viewType.Assembly.GetType(viewName.Replace(".Views.", ".ViewModels.") + "ViewModel");
        }

        private static void Autowire(BindableObject view)
        {
            var viewModelType = FindViewModelType(view.GetType());
            // Without a running Prism application (a page built on its own) there is no container.
            var container = PrismApplicationBase.Current?.Container;
            if (viewModelType == null || container == null)
                return;

            if (view is Page page)
            {
                var navigationService = (INavigationService)container.Resolve(typeof(INavigationService));
                if (navigationService is IPageAware pageAware)
                    pageAware.Page = page;
                view.BindingContext = container.Resolve(viewModelType, (typeof(INavigationService), (object)navigationService));
            }
            else
            {
                view.BindingContext = container.Resolve(viewModelType);
            }
        }
    }
}
