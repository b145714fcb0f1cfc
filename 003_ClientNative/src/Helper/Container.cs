/*
 * Maps each service type to a Lazy, so an instance is built on the first resolve and then shared;
 * registering the same type again replaces the entry. To build a type, Create takes its
 * constructor with the most parameters and resolves each parameter from this container,
 * recursively. A parameter type that is not registered throws InvalidOperationException.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;

namespace Caltavio.VidSeg.Client.Helper
{
    /// <summary>
    /// A small service container: every service is a singleton, registered as a type (built by constructor injection) or as an instance.
    /// </summary>
    public class Container : IServiceProvider
    {
        /// <summary>
        /// A Lazy in its default thread-safe mode runs the factory once, even when the first
        /// resolves come in concurrently.
        /// </summary>
        private readonly ConcurrentDictionary<Type, Lazy<object>> services = new ConcurrentDictionary<Type, Lazy<object>>();

        public void Register<TService, TImplementation>() where TImplementation : TService
            => Register(typeof(TService), typeof(TImplementation));

        public void Register<TService>() => Register(typeof(TService), typeof(TService));

        public void Register<TService>(TService instance) => services[typeof(TService)] = new Lazy<object>(() => instance);

        public void Register(Type service, Type implementation) => services[service] = new Lazy<object>(() => Create(implementation));

        public T Resolve<T>() => (T)GetService(typeof(T));

        public object GetService(Type serviceType)
            => services.TryGetValue(serviceType, out var service)
                ? service.Value
                : throw new InvalidOperationException($"Service [{serviceType}] is not registered.");

        private object Create(Type type)
        {
            // Between constructors with the same parameter count, the first in reflection order
            // wins. A type with no public constructor makes First throw.
            var constructor = type.GetConstructors().OrderByDescending(a => a.GetParameters().Length).First();
            return constructor.Invoke(constructor.GetParameters().Select(a => GetService(a.ParameterType)).ToArray());
        }
    }
}
