// Stand-in for XLabs.Ioc: SimpleContainer and the static Resolver, a small working IoC container.
using System;
using System.Collections.Generic;

namespace XLabs.Ioc
{
    public interface IResolver
    {
        /// <summary>The instance the registered factory makes for T, or null when T is not registered.</summary>
        T Resolve<T>() where T : class;
    }

    /// <summary>Keeps one factory per type; its resolver calls the factory on each Resolve.</summary>
    public class SimpleContainer
    {
        readonly Dictionary<Type, Func<IResolver, object>> _factories = new Dictionary<Type, Func<IResolver, object>>();
        readonly ContainerResolver _resolver;

        public SimpleContainer()
        {
            _resolver = new ContainerResolver(this);
        }

        public SimpleContainer Register<T>(Func<IResolver, T> func) where T : class
        {
            lock (_factories)
            {
                _factories[typeof(T)] = func;
            }
            return this;
        }

        public IResolver GetResolver() => _resolver;

        sealed class ContainerResolver : IResolver
        {
            readonly SimpleContainer _container;

            internal ContainerResolver(SimpleContainer container)
            {
                _container = container;
            }

            public T Resolve<T>() where T : class
            {
                Func<IResolver, object> factory;
                lock (_container._factories)
                {
                    _container._factories.TryGetValue(typeof(T), out factory);
                }
                return (T)factory?.Invoke(this);
            }
        }
    }

    /// <summary>The application-wide resolver: set once, reset before it is set again.</summary>
    public static class Resolver
    {
        static IResolver _current;

        public static void SetResolver(IResolver resolver)
        {
            if (_current != null)
            {
                throw new InvalidOperationException("The resolver is already set; call ResetResolver first.");
            }
            _current = resolver ?? throw new ArgumentNullException(nameof(resolver));
        }

        public static void ResetResolver()
        {
            _current = null;
        }

        public static T Resolve<T>() where T : class
        {
            var resolver = _current ?? throw new InvalidOperationException("The resolver has not been set.");
            return resolver.Resolve<T>();
        }
    }
}
