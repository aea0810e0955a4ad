using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using SelveNor.DefaultServices;
using SelveNor.Integration;

namespace SelveNor
{
    /// <summary>
    /// Service container behind <see cref="IClassFactory"/>. A service resolves to its
    /// registration; an unregistered concrete class is built through the constructor with the most
    /// parameters that all resolve; IFactory&lt;T&gt; is supplied for a registered T. Interfaces
    /// without a registration resolve to null.
    /// </summary>
    public class ClassFactory : IClassFactory
    {
        private sealed class Registration
        {
            /// <summary>
            /// Null for a registered instance, which is then held in Value.
            /// </summary>
            public Func<ClassFactory, object> Constructor;
            public bool Singleton;
            public object Value;
        }

        /// <summary>
        /// The IFactory&lt;T&gt; handed out for a registered T that has no IFactory registration
        /// of its own.
        /// </summary>
        private sealed class ServiceFactory<T> : IFactory<T>
        {
            public IClassFactory DependencyFactory { get; set; }

            public T Create()
            {
                return (T)DependencyFactory.CreatePolicy(typeof(T));
            }
        }

        /// <summary>
        /// Disposes its value when disposed, unless Complete was called first (the value then
        /// belongs to whoever took it).
        /// </summary>
        public sealed class DisposableHolder<T> : IDisposable where T : IDisposable
        {
            private bool completed;

            internal DisposableHolder(T value)
            {
                Value = value;
            }

            public T Value { get; private set; }

            public void Complete()
            {
                completed = true;
            }

            public void Dispose()
            {
                if (!completed && Value != null)
                {
                    Value.Dispose();
                }
                completed = true;
            }
        }

        private static IClassFactory instance;

        private readonly object sync = new object();
        private readonly Dictionary<Type, Registration> registrations = new Dictionary<Type, Registration>();
        private readonly Dictionary<Type, List<Action<IClassFactory, object>>> initializers = new Dictionary<Type, List<Action<IClassFactory, object>>>();
        /// <summary>
        /// Services registered by this class as defaults; any later registration replaces them.
        /// </summary>
        private readonly HashSet<Type> defaults = new HashSet<Type>();

        /// <param name="settingsProvider">Provider resolved for ISettingsProvider, SharedSettings
        /// and the other views of the current settings.</param>
        /// <param name="source">Factory whose registrations are copied; when null, the defaults of
        /// this assembly's services are registered.</param>
        public ClassFactory(ISettingsProvider settingsProvider, ClassFactory source)
        {
            if (source == null)
            {
                RegisterDefaults();
            }
            else
            {
                lock (source.sync)
                {
                    foreach (var pair in source.registrations)
                    {
                        // Singletons created by the source stay with it; this factory creates its own.
                        registrations[pair.Key] = new Registration
                        {
                            Constructor = pair.Value.Constructor,
                            Singleton = pair.Value.Singleton,
                            Value = pair.Value.Constructor == null ? pair.Value.Value : null
                        };
                    }
                    foreach (var pair in source.initializers)
                    {
                        initializers[pair.Key] = new List<Action<IClassFactory, object>>(pair.Value);
                    }
                    defaults.UnionWith(source.defaults);
                    OverrideExistingServicesWhenRegister = source.OverrideExistingServicesWhenRegister;
                }
            }
            if (settingsProvider != null)
            {
                Add(typeof(ISettingsProvider), new Registration { Value = settingsProvider }, true);
            }
            // Disposed with the session's services, after them (see Utils.ShutdownSession).
            Utils.RegisterDisposableService(this);
        }

        private void RegisterDefaults()
        {
            Func<ClassFactory, object> currentSettings = f =>
            {
                ISettingsProvider provider = f.SettingsProvider;
                return provider == null ? null : provider.CurrentSettings;
            };
            foreach (Type type in new[] { typeof(SharedSettings), typeof(ISelveNorServiceRequestSettings), typeof(ISelveNorServiceRequestSettingsData), typeof(IEmailInjectSettings) })
            {
                registrations[type] = new Registration { Constructor = currentSettings };
            }
            registrations[typeof(IPolicyWorker)] = new Registration { Constructor = f => f.Construct(typeof(PolicyWorker)) };
            registrations[typeof(IFormatter)] = new Registration { Constructor = f => f.Construct(typeof(FormatUtils)) };
            registrations[typeof(IVersionCompatibilityChecker)] = new Registration { Constructor = f => f.Construct(typeof(VersionCompatibilityCheckerSameBuild)) };
            registrations[typeof(IEmailTransformation)] = new Registration { Constructor = f => f.Construct(typeof(EmailTransformationBySettingsFileMask)) };
            registrations[typeof(IApiKeyStorage)] = new Registration { Constructor = f => f.Construct(typeof(PlainApiKeyStorage)) };
            defaults.UnionWith(registrations.Keys);
        }

        #region Static members

        public static IClassFactory Instance
        {
            get { return instance; }
            set { instance = value; }
        }

        public static bool HasInstance
        {
            get { return instance != null; }
        }

        /// <summary>
        /// Runs the assembly services of the bootstrapper and of its dependencies (dependencies
        /// first, each bootstrapper and each service once): Preregister of all, then Register of
        /// all with <see cref="Instance"/>.
        /// </summary>
        public static void Bootstrap(IClassFactoryBootstrapper bootstrapper)
        {
            List<IClassFactoryAssemblyService> services = new List<IClassFactoryAssemblyService>();
            CollectServices(bootstrapper, new HashSet<Type>(), services);

            foreach (IClassFactoryAssemblyService service in services)
            {
                service.Preregister();
            }
            if (!HasInstance)
            {
                Instance = new ClassFactory(null, null);
            }
            foreach (IClassFactoryAssemblyService service in services)
            {
                service.Register(Instance);
            }
        }

        private static void CollectServices(IClassFactoryBootstrapper bootstrapper, HashSet<Type> visited, List<IClassFactoryAssemblyService> services)
        {
            // Bootstrappers list their dependencies as new objects, so "once" goes by type.
            if (!visited.Add(bootstrapper.GetType()))
            {
                return;
            }
            foreach (IClassFactoryBootstrapper dependency in bootstrapper.Dependencies)
            {
                CollectServices(dependency, visited, services);
            }
            foreach (IClassFactoryAssemblyService service in bootstrapper.AllFactoryAssemblyServices)
            {
                if (!services.Any(s => s.GetType() == service.GetType()))
                {
                    services.Add(service);
                }
            }
        }

        /// <summary>
        /// Disposes the current instance and clears it.
        /// </summary>
        public static void Shutdown()
        {
            IClassFactory factory = instance;
            instance = null;
            if (factory != null)
            {
                factory.Dispose();
            }
        }

        public static void Create<T>(out T value) where T : class
        {
            value = Instance.CreatePolicy<T>();
        }

        /// <summary>
        /// Holds a new disposable until the caller hands it on: the holder disposes it unless
        /// Complete was called.
        /// </summary>
        public static DisposableHolder<T> WrapDisposable<T>(Func<T> create) where T : IDisposable
        {
            return new DisposableHolder<T>(create());
        }

        #endregion

        /// <summary>
        /// A factory with the same registrations that resolves the settings through another
        /// provider.
        /// </summary>
        public IClassFactory CloneWithSettings(ISettingsProvider settingsProvider)
        {
            return new ClassFactory(settingsProvider, this);
        }

        #region IClassFactory Members

        public bool OverrideExistingServicesWhenRegister { get; set; }

        public ISettingsProvider SettingsProvider
        {
            get { return CreatePolicy<ISettingsProvider>(); }
        }

        public ITracingModule TracingModule
        {
            get { return CreatePolicy<ITracingModule>(); }
        }

        public IEmailInjectSettings EmailInjectSettings
        {
            get { return CreatePolicy<IEmailInjectSettings>(); }
        }

        public IUiHelper UiHelper
        {
            get { return CreatePolicy<IUiHelper>(); }
        }

        public EmailParser EmailParser
        {
            get { return CreatePolicy<EmailParser>(); }
        }

        public IErrorConverter ErrorConverter
        {
            get { return CreatePolicy<IErrorConverter>(); }
        }

        public T CreatePolicy<T>() where T : class
        {
            return (T)Resolve(typeof(T), false);
        }

        /// <param name="ignoreSingletons">When true, a singleton service is created anew rather
        /// than taken from (or kept in) the cache.</param>
        public T CreatePolicy<T>(bool ignoreSingletons) where T : class
        {
            return (T)Resolve(typeof(T), ignoreSingletons);
        }

        public object CreatePolicy(Type type)
        {
            return Resolve(type, false);
        }

        public void Register<T, TClass>() where TClass : class, T
        {
            Register<T, TClass>(false);
        }

        public void Register<T, TClass>(bool singleton) where TClass : class, T
        {
            Add(typeof(T), new Registration { Constructor = f => f.Construct(typeof(TClass)), Singleton = singleton }, OverrideExistingServicesWhenRegister);
        }

        public void Register<T>(T value) where T : class
        {
            Add(typeof(T), new Registration { Value = Initialize(typeof(T), value) }, OverrideExistingServicesWhenRegister);
        }

        public void Register<T>(Func<IClassFactory, T> constructor) where T : class
        {
            Add(typeof(T), new Registration { Constructor = f => constructor(f) }, OverrideExistingServicesWhenRegister);
        }

        /// <summary>
        /// Runs the initializer on each T this factory creates, and on each T registered after it.
        /// </summary>
        public void RegisterInitializer<T>(Action<IClassFactory, T> initializer) where T : class
        {
            AddInitializer(typeof(T), (f, o) => initializer(f, (T)o));
        }

        /// <summary>
        /// Registers TC for T and runs the initializer on each TC created for T.
        /// </summary>
        public void RegisterInitializer<T, TC>(Action<IClassFactory, TC> initializer) where TC : class, T
        {
            Register<T, TC>();
            AddInitializer(typeof(T), (f, o) =>
            {
                TC value = o as TC;
                if (value != null)
                {
                    initializer(f, value);
                }
            });
        }

        /// <summary>
        /// Sets each [DependencyInjection] property that resolves to a service.
        /// </summary>
        public void Buildup(object service)
        {
            if (service == null)
            {
                return;
            }
            foreach (PropertyInfo property in service.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                if (property.CanWrite && property.IsDefined(typeof(DependencyInjectionAttribute), true))
                {
                    object value = Resolve(property.PropertyType, false);
                    if (value != null)
                    {
                        property.SetValue(service, value, null);
                    }
                }
            }
        }

        /// <summary>
        /// Disposes the singletons this factory created.
        /// </summary>
        public void Dispose()
        {
            List<IDisposable> created = new List<IDisposable>();
            lock (sync)
            {
                foreach (Registration registration in registrations.Values)
                {
                    if (registration.Constructor != null && registration.Value != null)
                    {
                        IDisposable disposable = registration.Value as IDisposable;
                        if (disposable != null && disposable != this)
                        {
                            created.Add(disposable);
                        }
                        registration.Value = null;
                    }
                }
            }
            foreach (IDisposable disposable in created)
            {
                Utils.DisposeService(disposable);
            }
        }

        #endregion

        private void Add(Type type, Registration registration, bool overrideExisting)
        {
            lock (sync)
            {
                if (overrideExisting || defaults.Contains(type) || !registrations.ContainsKey(type))
                {
                    registrations[type] = registration;
                    defaults.Remove(type);
                }
            }
        }

        private void AddInitializer(Type type, Action<IClassFactory, object> initializer)
        {
            lock (sync)
            {
                List<Action<IClassFactory, object>> list;
                if (!initializers.TryGetValue(type, out list))
                {
                    initializers[type] = list = new List<Action<IClassFactory, object>>();
                }
                list.Add(initializer);
            }
        }

        private bool IsRegistered(Type type)
        {
            lock (sync)
            {
                return registrations.ContainsKey(type);
            }
        }

        private object Resolve(Type type, bool ignoreSingletons)
        {
            if (type == typeof(IClassFactory) || type == typeof(ClassFactory))
            {
                return this;
            }

            Registration registration;
            lock (sync)
            {
                if (registrations.TryGetValue(type, out registration))
                {
                    if (registration.Constructor == null)
                    {
                        return registration.Value;
                    }
                    if (registration.Singleton && !ignoreSingletons)
                    {
                        if (registration.Value == null)
                        {
                            registration.Value = Initialize(type, registration.Constructor(this));
                        }
                        return registration.Value;
                    }
                }
            }
            if (registration != null)
            {
                return Initialize(type, registration.Constructor(this));
            }

            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(IFactory<>) && IsRegistered(type.GetGenericArguments()[0]))
            {
                return Initialize(type, Activator.CreateInstance(typeof(ServiceFactory<>).MakeGenericType(type.GetGenericArguments())));
            }
            if (type.IsAbstract || type.IsValueType || type == typeof(string) || type.ContainsGenericParameters)
            {
                return null;
            }
            return Initialize(type, Construct(type));
        }

        /// <summary>
        /// Builds the class through the public constructor with the most parameters that all
        /// resolve, then fills its [DependencyInjection] properties. Null when none resolves.
        /// </summary>
        private object Construct(Type type)
        {
            foreach (ConstructorInfo constructor in type.GetConstructors().OrderByDescending(c => c.GetParameters().Length))
            {
                ParameterInfo[] parameters = constructor.GetParameters();
                object[] arguments = new object[parameters.Length];
                int i = 0;
                for (; i < parameters.Length; i++)
                {
                    // A constructor taking its own type (a copy constructor) is never usable here.
                    if (parameters[i].ParameterType == type || (arguments[i] = Resolve(parameters[i].ParameterType, false)) == null)
                    {
                        break;
                    }
                }
                if (i == parameters.Length)
                {
                    object value = constructor.Invoke(arguments);
                    Buildup(value);
                    return value;
                }
            }
            return null;
        }

        /// <summary>
        /// Gives a new object its dependency factory and runs the initializers of its service.
        /// </summary>
        private object Initialize(Type type, object value)
        {
            if (value == null)
            {
                return null;
            }
            IHasDependencyFactory hasFactory = value as IHasDependencyFactory;
            if (hasFactory != null && hasFactory.DependencyFactory == null)
            {
                hasFactory.DependencyFactory = this;
            }

            List<Action<IClassFactory, object>> list;
            lock (sync)
            {
                if (!initializers.TryGetValue(type, out list))
                {
                    return value;
                }
                list = new List<Action<IClassFactory, object>>(list);
            }
            foreach (Action<IClassFactory, object> initializer in list)
            {
                initializer(this, value);
            }
            return value;
        }
    }
}
