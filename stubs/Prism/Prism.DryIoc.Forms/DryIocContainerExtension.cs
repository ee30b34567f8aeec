// Stand-in for Prism.DryIoc.Forms and DryIoc: a constructor-injection container (transient, lazy singleton, instance, named).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using Prism.Ioc;

namespace Prism.DryIoc
{
    /// <summary>
    /// Builds a type through its public constructor with the most parameters, resolving each parameter.
    /// Unregistered concrete classes are built the same way (new instance each time).
    /// </summary>
    internal sealed class DryIocContainerExtension : IContainerExtension
    {
        private sealed class Registration
        {
            public Type Implementation;
            public bool Singleton;
            public bool Created;
            public object Instance;
        }

        private static readonly (Type Type, object Instance)[] NoParameters = new (Type, object)[0];

        private readonly Dictionary<(Type, string), Registration> _registrations = new Dictionary<(Type, string), Registration>();
        private readonly object _singletonLock = new object();

        public IContainerRegistry Register(Type from, Type to) => Add(from, to, null, false);

        public IContainerRegistry Register(Type from, Type to, string name) => Add(from, to, name, false);

        public IContainerRegistry RegisterSingleton(Type from, Type to) => Add(from, to, null, true);

        public IContainerRegistry RegisterInstance(Type type, object instance)
        {
            if (type == null)
                throw new ArgumentNullException(nameof(type));
            if (instance != null && !type.IsInstanceOfType(instance))
                throw new ArgumentException($"{instance.GetType()} is not a {type}.", nameof(instance));

            lock (_registrations)
                _registrations[(type, null)] = new Registration { Singleton = true, Created = true, Instance = instance };
            return this;
        }

        private IContainerRegistry Add(Type from, Type to, string name, bool singleton)
        {
            if (from == null)
                throw new ArgumentNullException(nameof(from));
            if (to == null)
                throw new ArgumentNullException(nameof(to));
            if (!from.IsAssignableFrom(to) || to.IsAbstract || to.IsInterface)
                throw new ArgumentException($"{to} is not a concrete {from}.", nameof(to));

            lock (_registrations)
                _registrations[(from, name)] = new Registration { Implementation = to, Singleton = singleton };
            return this;
        }

        public object Resolve(Type type) => Resolve(type, null, NoParameters, new Stack<Type>());

        public object Resolve(Type type, params (Type Type, object Instance)[] parameters)
            => Resolve(type, null, parameters ?? NoParameters, new Stack<Type>());

        /// <summary>A named registration; KeyNotFoundException when there is none.</summary>
        public object Resolve(Type type, string name) => Resolve(type, name, NoParameters, new Stack<Type>());

        private object Resolve(Type type, string name, (Type Type, object Instance)[] parameters, Stack<Type> chain)
        {
            if (type == null)
                throw new ArgumentNullException(nameof(type));

            Registration registration;
            lock (_registrations)
                _registrations.TryGetValue((type, name), out registration);

            if (registration == null)
            {
                if (name != null)
                    throw new KeyNotFoundException($"Nothing is registered under the name '{name}'.");
                // An unregistered IEnumerable<T> or other interface throws here, whereas DryIoc
                // resolves IEnumerable<T> and Func<T> as wrappers without any registration; this
                // stub has no wrappers.
                if (!type.IsClass || type.IsAbstract || type == typeof(string) || type.IsArray)
                    throw new InvalidOperationException($"{type} is not registered{Chain(chain)}.");
                return Construct(type, parameters, chain);
            }

            if (!registration.Singleton)
                return Construct(registration.Implementation, parameters, chain);

            lock (_singletonLock)
            {
                if (!registration.Created)
                {
                    registration.Instance = Construct(registration.Implementation, parameters, chain);
                    registration.Created = true;
                }

                return registration.Instance;
            }
        }

        private object Construct(Type type, (Type Type, object Instance)[] parameters, Stack<Type> chain)
        {
            if (chain.Contains(type))
                throw new InvalidOperationException($"{type} depends on itself{Chain(chain)}.");

            var constructor = type.GetConstructors()
                .OrderByDescending(c => c.GetParameters().Length)
                .FirstOrDefault()
                ?? throw new InvalidOperationException($"{type} has no public constructor{Chain(chain)}.");

            chain.Push(type);
            try
            {
                var arguments = constructor.GetParameters()
                    .Select(p =>
                    {
                        foreach (var given in parameters)
                        {
                            if (given.Type == p.ParameterType)
                                return given.Instance;
                        }

                        // Only the requested type's own constructor takes the given parameters.
                        return Resolve(p.ParameterType, null, NoParameters, chain);
                    })
                    .ToArray();

                try
                {
                    return constructor.Invoke(arguments);
                }
                catch (TargetInvocationException ex) when (ex.InnerException != null)
                {
                    ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
                    throw;
                }
            }
            finally
            {
                chain.Pop();
            }
        }

        private static string Chain(Stack<Type> chain)
            => chain.Count == 0 ? string.Empty : " (needed by " + string.Join(" <- ", chain.Select(t => t.Name)) + ")";
    }
}
