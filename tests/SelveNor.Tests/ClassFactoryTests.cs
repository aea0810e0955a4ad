/*
 * Checks ClassFactory on fresh instances built over static settings: plain and singleton
 * registration and disposal, initializers, constructor and property injection, cloning with other
 * settings, and the order of bootstrapping. Each test builds its own factory through NewFactory
 * and leaves every other factory untouched. The bootstrap test goes through the static Bootstrap
 * and records the calls it gets in a shared list.
 */
using System;
using System.Collections.Generic;
using SelveNor.Settings;
using Xunit;

namespace SelveNor.Tests
{
    public class ClassFactoryTests
    {
        public interface IService
        {
        }

        public class Service : IService, IDisposable
        {
            /// <summary>
            /// Set by Dispose, so a test can see that disposing the factory reached a cached
            /// instance.
            /// </summary>
            public bool Disposed;
            public string Tag;

            public void Dispose()
            {
                Disposed = true;
            }
        }

        // Built as the upload interfaces are: through the factory, with a ClassUtilities parameter.
        public class Consumer
        {
            /// <summary>
            /// The factory must supply all three parameters, including an IFactory for the
            /// registered interface and a ClassUtilities.
            /// </summary>
            public Consumer(IService service, IFactory<IService> serviceFactory, ClassUtilities utilities)
            {
                Service = service;
                ServiceFactory = serviceFactory;
            }

            public IService Service { get; }
            public IFactory<IService> ServiceFactory { get; }
        }

        public class Built
        {
            /// <summary>
            /// Marks the property that Buildup fills on an object created outside the factory.
            /// </summary>
            [DependencyInjection]
            public IService Injected { get; set; }
        }

        private static ClassFactory NewFactory()
        {
            // Each factory gets a new SharedSettings, so tests share no settings state.
            return new ClassFactory(new SettingsProviderStatic(new SharedSettings()), null);
        }

        [Fact]
        public void SingletonsAreCachedAndDisposed()
        {
            var factory = NewFactory();
            factory.Register<IService, Service>();
            // After a plain Register, each CreatePolicy call builds a new instance.
            Assert.NotSame(factory.CreatePolicy<IService>(), factory.CreatePolicy<IService>());

            // The flag is set before IService is registered a second time, this time with true;
            // from then on CreatePolicy returns one cached instance.
            factory.OverrideExistingServicesWhenRegister = true;
            factory.Register<IService, Service>(true);
            var singleton = (Service)factory.CreatePolicy<IService>();
            Assert.Same(singleton, factory.CreatePolicy<IService>());

            // Disposing the factory reaches the cached singleton, which records it in Disposed.
            factory.Dispose();
            Assert.True(singleton.Disposed);
        }

        [Fact]
        public void InitializersRunOnCreatedServices()
        {
            var factory = NewFactory();
            // The first initializer also registers Service for IService. The two run in order, so
            // "first" then "+second" gives "first+second".
            factory.RegisterInitializer<IService, Service>((c, s) => s.Tag = "first");
            factory.RegisterInitializer<IService>((c, s) => ((Service)s).Tag += "+second");
            Assert.Equal("first+second", ((Service)factory.CreatePolicy<IService>()).Tag);
        }

        [Fact]
        public void ConstructorAndPropertyInjection()
        {
            var factory = NewFactory();
            factory.Register<IService, Service>();

            // Consumer is not registered, yet the factory builds it and resolves each of its
            // constructor parameters.
            var consumer = factory.CreatePolicy<Consumer>();
            Assert.IsType<Service>(consumer.Service);
            Assert.IsType<Service>(consumer.ServiceFactory.Create());

            var built = new Built();
            // Buildup fills the marked property on an instance built with new.
            factory.Buildup(built);
            Assert.IsType<Service>(built.Injected);
        }

        [Fact]
        public void CloneResolvesOtherSettingsWithSameRegistrations()
        {
            var factory = NewFactory();
            factory.Register<IService, Service>(true);
            var settings = new SharedSettings();
            var provider = new SettingsProviderStatic(settings);

            // The clone keeps the registrations but resolves SharedSettings from the new provider,
            // while the original factory still gives its own settings.
            var clone = factory.CloneWithSettings(provider);
            Assert.Same(provider, clone.SettingsProvider);
            Assert.Same(settings, clone.CreatePolicy<SharedSettings>());
            Assert.IsType<Service>(clone.CreatePolicy<IService>());
            Assert.NotSame(settings, factory.CreatePolicy<SharedSettings>());
        }

        private class Bootstrapper : IClassFactoryBootstrapper, IClassFactoryAssemblyService
        {
            private readonly string name;
            private readonly List<string> log;
            private readonly Func<IClassFactoryBootstrapper[]> dependencies;

            public Bootstrapper(string name, List<string> log, Func<IClassFactoryBootstrapper[]> dependencies)
            {
                this.name = name;
                this.log = log;
                this.dependencies = dependencies;
            }

            public IEnumerable<IClassFactoryBootstrapper> Dependencies
            {
                // The list is built anew on each get, so dependencies are new objects each time
                // and can only be matched by type.
                get { return dependencies(); }
            }

            public IEnumerable<IClassFactoryAssemblyService> AllFactoryAssemblyServices
            {
                get { yield return this; }
            }

            public void Preregister()
            {
                log.Add("pre " + name);
            }

            public void Register(IClassFactory factory)
            {
                Assert.NotNull(factory);
                log.Add("reg " + name);
            }
        }

        // Bootstrappers are told apart by type, as the real ones are created anew on each access.
        private class Core : Bootstrapper
        {
            public Core(List<string> log) : base("core", log, () => new IClassFactoryBootstrapper[0]) { }
        }

        private class Ui : Bootstrapper
        {
            /// <summary>
            /// The graph: App depends on Core and Ui, and Ui depends on Core again, so Core is
            /// reached twice.
            /// </summary>
            public Ui(List<string> log) : base("ui", log, () => new IClassFactoryBootstrapper[] { new Core(log) }) { }
        }

        private class App : Bootstrapper
        {
            public App(List<string> log) : base("app", log, () => new IClassFactoryBootstrapper[] { new Core(log), new Ui(log) }) { }
        }

        [Fact]
        public void BootstrapRunsDependenciesFirstAndOnce()
        {
            // The global instance is left as it is: other test classes use it at the same time.
            var log = new List<string>();
            ClassFactory.Bootstrap(new App(log));
            // Every Preregister runs before any Register, dependencies come before the
            // bootstrapper that needs them, and Core appears once even though it is reached twice.
            Assert.Equal(new[] { "pre core", "pre ui", "pre app", "reg core", "reg ui", "reg app" }, log);
        }
    }
}
