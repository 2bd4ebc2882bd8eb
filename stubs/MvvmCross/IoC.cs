// Stand-in for MvvmCross's IoC container (MvvmCross 6.x): lazy singletons, plain types and
// constructor injection, as the app's Setup and App.Initialize use them.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using MvvmCross.IoC;

namespace MvvmCross
{
    public static class Mvx
    {
        public static IMvxIoCProvider IoCProvider => MvxIoCProvider.Instance;
    }
}

namespace MvvmCross.IoC
{
    public interface IMvxIoCProvider
    {
        T Resolve<T>() where T : class;
        object Resolve(Type type);
        void RegisterSingleton<TInterface>(TInterface instance) where TInterface : class;
        void LazyConstructAndRegisterSingleton<TInterface, TType>() where TInterface : class where TType : class, TInterface;
        void LazyConstructAndRegisterSingleton(Type interfaceType, Type type);
        void RegisterSingleton(Type interfaceType, Func<object> theConstructor);
        object IoCConstruct(Type type);
    }

    public class MvxIoCProvider : IMvxIoCProvider
    {
        /// <summary>
        /// Here a container exists before Initialize is ever called. In MvvmCross, no IoC provider
        /// is available until one is initialized.
        /// </summary>
        public static IMvxIoCProvider Instance { get; private set; } = new MvxIoCProvider();

        /// <summary>Starts an empty container, as a new process of the app does.</summary>
        public static IMvxIoCProvider Initialize()
        {
            Instance = new MvxIoCProvider();
            return Instance;
        }

        private readonly ConcurrentDictionary<Type, Func<object>> _resolvers = new ConcurrentDictionary<Type, Func<object>>();

        public T Resolve<T>() where T : class => (T)Resolve(typeof(T));

        public object Resolve(Type type)
        {
            if (_resolvers.TryGetValue(type, out var resolver))
                return resolver();
            // An unregistered type throws InvalidOperationException in this stub. MvvmCross throws
            // its own MvxIoCResolveException instead.
            throw new InvalidOperationException("Failed to resolve type " + type.FullName);
        }

        public void RegisterSingleton<TInterface>(TInterface instance) where TInterface : class
        {
            _resolvers[typeof(TInterface)] = () => instance;
        }

        public void LazyConstructAndRegisterSingleton<TInterface, TType>() where TInterface : class where TType : class, TInterface
            => LazyConstructAndRegisterSingleton(typeof(TInterface), typeof(TType));

        public void LazyConstructAndRegisterSingleton(Type interfaceType, Type type)
            => RegisterSingleton(interfaceType, () => IoCConstruct(type));

        /// <summary>The constructor runs once, at the first resolve.</summary>
        public void RegisterSingleton(Type interfaceType, Func<object> theConstructor)
        {
            var lazy = new Lazy<object>(theConstructor);
            _resolvers[interfaceType] = () => lazy.Value;
        }

        /// <summary>Builds the type through its public constructor with the most parameters, each resolved here.</summary>
        public object IoCConstruct(Type type)
        {
            var ctor = type.GetConstructors().OrderByDescending(c => c.GetParameters().Length).FirstOrDefault()
                       ?? throw new InvalidOperationException("No public constructor on " + type.FullName);
            var args = ctor.GetParameters().Select(p => Resolve(p.ParameterType)).ToArray();
            return ctor.Invoke(args);
        }
    }

    public static class MvxTypeExtensions
    {
        public static IEnumerable<Type> CreatableTypes(this Assembly assembly)
            => assembly.GetTypes().Where(t => t.IsClass && !t.IsAbstract && t.GetConstructors().Length > 0);

        public static IEnumerable<Type> EndingWith(this IEnumerable<Type> types, string endingWith)
            => types.Where(t => t.Name.EndsWith(endingWith, StringComparison.Ordinal));

        public static IEnumerable<KeyValuePair<Type, Type[]>> AsInterfaces(this IEnumerable<Type> types)
            => types.Select(t => new KeyValuePair<Type, Type[]>(t, t.GetInterfaces()));

        public static void RegisterAsLazySingleton(this IEnumerable<KeyValuePair<Type, Type[]>> pairs)
        {
            foreach (var pair in pairs)
            {
                var lazy = new Lazy<object>(() => Mvx.IoCProvider.IoCConstruct(pair.Key));
                foreach (var service in pair.Value)
                    Mvx.IoCProvider.RegisterSingleton(service, () => lazy.Value);
            }
        }
    }
}
