/*
 * Declares the dependency-injection contract: a factory that maps service types to
 * implementations, instances or constructor delegates, creates them on demand and exposes common
 * services. Assembly services and bootstrappers supply the registrations.
 */
using System;
using System.Collections.Generic;
using SelveNor.FTA;
using SelveNor.Integration;

namespace SelveNor
{
	public interface IClassFactory : IDisposable
	{
		ISettingsProvider SettingsProvider { get; }

		ITracingModule TracingModule { get; }
		IEmailInjectSettings EmailInjectSettings { get; }
		IUiHelper UiHelper { get; }

		/// <summary>
		/// Create new instanse of <typeparamref name="T"/> policy.
		/// </summary>
		T CreatePolicy<T>(bool ignoreSingletons) where T : class;

		object CreatePolicy(Type type);

		/// <summary>
		/// Create new instance of <typeparamref name="T"/> policy.
		/// </summary>
		T CreatePolicy<T>() where T : class;

		void Register<T, TClass>()
			where TClass : class, T;

		void Register<T, TClass>(bool singleton)
			where TClass : class, T;

		void Register<T>(T value) where T : class;
		/// <summary>
		/// The delegate receives the factory itself, so a constructor can resolve its own
		/// dependencies.
		/// </summary>
		void Register<T>(Func<IClassFactory, T> constructor) where T : class;
		void RegisterInitializer<T>(Action<IClassFactory, T> initializer) where T : class;
		/// <summary>
		/// This form registers an initializer typed on the concrete class TC, which must implement
		/// T.
		/// </summary>
		void RegisterInitializer<T, TC>(Action<IClassFactory, TC> initializer) where TC : class, T;
		
		EmailParser EmailParser { get; }
		IErrorConverter ErrorConverter { get; }

		void Buildup(object service);

		bool OverrideExistingServicesWhenRegister { get; set; }
	}

	public interface IClassFactoryAssemblyService
	{
		void Preregister();
		void Register(IClassFactory factory);
	}

	public interface IClassFactoryBootstrapper
	{
		/// <summary>
		/// A bootstrapper can list other bootstrappers it depends on.
		/// </summary>
		IEnumerable<IClassFactoryBootstrapper> Dependencies { get; }
		IEnumerable<IClassFactoryAssemblyService> AllFactoryAssemblyServices { get; }
	}
}
