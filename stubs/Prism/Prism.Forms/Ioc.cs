// Stand-in for Prism (Prism.Core, Prism.Ioc): container contracts and the registration/resolve extensions.
using System;
using Prism.Mvvm;

namespace Prism.Ioc
{
    public interface IContainerProvider
    {
        object Resolve(Type type);

        /// <summary>Resolves with some constructor arguments given by type (e.g. a page's INavigationService).</summary>
        object Resolve(Type type, params (Type Type, object Instance)[] parameters);

        object Resolve(Type type, string name);
    }

    public interface IContainerRegistry
    {
        /// <summary>A new instance on every resolve.</summary>
        IContainerRegistry Register(Type from, Type to);

        IContainerRegistry Register(Type from, Type to, string name);

        /// <summary>One instance, created on first resolve.</summary>
        IContainerRegistry RegisterSingleton(Type from, Type to);

        IContainerRegistry RegisterInstance(Type type, object instance);
    }

    public interface IContainerExtension : IContainerProvider, IContainerRegistry
    {
    }

    public static class IocExtensions
    {
        public static T Resolve<T>(this IContainerProvider provider) => (T)provider.Resolve(typeof(T));

        public static IContainerRegistry Register<TFrom, TTo>(this IContainerRegistry registry) where TTo : TFrom
            => registry.Register(typeof(TFrom), typeof(TTo));

        public static IContainerRegistry RegisterSingleton<TFrom, TTo>(this IContainerRegistry registry) where TTo : TFrom
            => registry.RegisterSingleton(typeof(TFrom), typeof(TTo));

        public static IContainerRegistry RegisterInstance<T>(this IContainerRegistry registry, T instance)
            => registry.RegisterInstance(typeof(T), instance);

        /// <summary>Makes the page navigable by name (the class name unless given); its view model follows the naming rule.</summary>
        public static IContainerRegistry RegisterForNavigation<TView>(this IContainerRegistry registry, string name = null)
            => registry.Register(typeof(object), typeof(TView), name ?? typeof(TView).Name);

        /// <summary>Makes the page navigable by name with the given view model.</summary>
        public static IContainerRegistry RegisterForNavigation<TView, TViewModel>(this IContainerRegistry registry, string name = null)
            where TViewModel : class
        {
            ViewModelLocator.Register(typeof(TView), typeof(TViewModel));
            return registry.RegisterForNavigation<TView>(name);
        }
    }
}
