// Stand-in for the Unibase platform's dependency container (Unibase.Dependency): the platform is not
// to be had here. Written from the module's calls: registrations by type and by name, transient resolves.
using System;
using System.Collections.Generic;

namespace Unibase.Dependency
{
    public interface IResolvable { }

    public interface IDependencyProvider
    {
        void BuildContainer(IUnibaseContainer container);
    }

    public interface IStartupProvider
    {
        void Initialize();
    }

    public interface IUnibaseContainer
    {
        void RegisterType<TInterface, TImplementation>() where TImplementation : TInterface;
        void RegisterType<TInterface, TImplementation>(string name) where TImplementation : TInterface;
    }

    public static class DependencyConfig
    {
        private static readonly Dictionary<(Type, string), Type> Registrations = new Dictionary<(Type, string), Type>();

        public static IUnibaseContainer Container { get; } = new UnibaseContainer();

        public static T Resolve<T>() => Resolve<T>(string.Empty);

        public static T Resolve<T>(string name)
        {
            lock (Registrations)
            {
                if (!Registrations.TryGetValue((typeof(T), name ?? string.Empty), out Type implementation))
                    throw new InvalidOperationException($"No registration for {typeof(T).FullName} named '{name}'.");
                return (T)Activator.CreateInstance(implementation, nonPublic: true);
            }
        }

        private class UnibaseContainer : IUnibaseContainer
        {
            public void RegisterType<TInterface, TImplementation>() where TImplementation : TInterface
                => RegisterType<TInterface, TImplementation>(string.Empty);

            public void RegisterType<TInterface, TImplementation>(string name) where TImplementation : TInterface
            {
                lock (Registrations) Registrations[(typeof(TInterface), name)] = typeof(TImplementation);
            }
        }
    }
}
