using System;
using SelveNor.FTA;
using SelveNor.Settings.ValueProviders;
using SelveNor.Settings;
using SelveNor.WCF;

namespace SelveNor.Settings
{
	/// <summary>
	/// Class used by the class factory to dynamically register
	/// Windows specific services
	/// </summary>
	public class RegisterServices : IClassFactoryAssemblyService
	{
		/// <summary>
		/// Wraps a factory delegate so that a null result falls back to a default instance. The
		/// registered service then resolves to the type named by policy, or to the default when
		/// none is named.
		/// </summary>
		private class ServiceWithDefault<T>
			where T : class
		{
			private T defaultValue;
			
			public Func<IClassFactory, T> CoreDelegate { get; set; }

			public void Initialize(IClassFactory factory)
			{
				// Taken once, before Create is registered for T. Every later Create whose
				// CoreDelegate returns null hands back this same instance.
				this.defaultValue = factory.CreatePolicy<T>();
				factory.Register<T>(this.Create);
			}

			public T Create(IClassFactory factory)
			{
				T value = this.CoreDelegate(factory);
				if (value == null)
				{
					value = this.defaultValue;
				}

				return value;
			}
		}
		
		/// <summary>
		/// Resolves to the class named by the policy setting keyed by the interface's full name,
		/// otherwise to the fallback captured in Initialize.
		/// </summary>
		private readonly ServiceWithDefault<IApiKeyStorage> apiKeyService = new ServiceWithDefault<IApiKeyStorage>()
			{
				CoreDelegate = CreateServiceByPolicy<IApiKeyStorage>
			};

		#region IClassFactoryAssemblyService Members
		/// <summary>
		/// Register services with the given class factory.
		/// </summary>
		/// <param name="factory">Class factory that shall be used to register services</param>
		/// <exception cref="ArgumentNullException">Threw if the factory argument is null</exception>
		public void Register(IClassFactory factory)
		{
			if (factory == null)
				throw new ArgumentNullException("factory");
			// Set before any Register call so that it applies to all the registrations below.
			factory.OverrideExistingServicesWhenRegister = true;

			#region Regular services

			factory.Register<SettingsProviderWorker>(
				WindowsClassFactory.Instance.SettingsProviderWorker);
			factory.Register<IFileContentDownloader, LocalFileSystemContentDownloader>();
			factory.Register<IHttpRequestServiceFactory, HttpRequestServiceFactory>();
			factory.Register<IContentEncodingService>(CreateContentEncoding);
			factory.Register<ISettingsProvider>(WindowsClassFactory.Instance.SettingsProvider);
			factory.Register<IFactory<IUploadAttachmentState>, UploadSessionStorageXmlFactory>();
			factory.Register<ISettingsValidatorService, SettingsValidatorService>();
			factory.Register<ISettingsLoader, SettingsLoader>(true);
			factory.Register<IDelegateListProvider>(
				c => new EventListDelegateProvider());
			factory.Register<IExceptionFactory, ExceptionFactory>();
			factory.Register<IHttpsConfigurationService, HttpsConfigurationService>(true);
			factory.Register<ILocalFileProvider, LocalFileProvider>();
			factory.Register<IMimeDatabase, MimeDatabase>();
			factory.Register<ISharedSettingsValueProvider>(SharedSettingsCombinedValueProvider.Instance);
			factory.Register<ITracingModule, DefaultTracingModule>(true);
			factory.Register<IWcfConnectionParameters, DefaultWcfConnectionParameters>();
			factory.Register<IUploaderServiceFactory, PassThroughUploaderServiceFactory>();
			factory.RegisterInitializer<IEnvironmentInformation, GenericEnvironmentInformation>(
				UpdateGenericEnvironmentInformation);
			factory.Register<ITraceWriter, WindowsTraceWriter>();
			factory.Register<TempFileHandler, TempFileHandler>(true);

			factory.Register<ISessionApiKeyProvider, SessionApiKeyProviderDefaultBrowser>();
			// Runs last. It captures the current IApiKeyStorage registration as the fallback and
			// then registers the policy-aware Create for it.
			this.apiKeyService.Initialize(factory);
			#endregion
		}

		/// <summary>
		/// Helper method, construct a service based on policy
		/// setting.
		/// </summary>
		/// <typeparam name="T">Type that shall be constructed</typeparam>
		/// <param name="classFactory">Class factory that shall be used to built the
		/// service</param>
		/// <returns>Returns a constructed instace of type T, or null if
		/// no setting was set.</returns>
		private static T CreateServiceByPolicy<T>(IClassFactory classFactory) where T : class
		{
			// The policy key is the service type's full name. Type.GetType is told to throw, so an
			// unknown class name goes to the catch, is traced and yields null.
			string className = SettingsHelper.GetStringPolicySetting(classFactory.CreatePolicy<ISharedSettingsValueProvider>(),
			                                                         typeof(T).FullName);
			if (!string.IsNullOrEmpty(className))
			{
				try
				{
					return (T) classFactory.CreatePolicy(Type.GetType(className, true));
				}
				catch (Exception ex)
				{
					Utils.Trace(ex);
				}
			}

			return null;
		}

		/// <summary>
		/// Constructs a new content encoding service based on
		/// settings.
		/// </summary>
		/// <param name="classFactory">Class factory that shall be used to find
		/// out what content encoding shall be used.</param>
		/// <returns>Returns a new content encoding service instance.</returns>
		private static IContentEncodingService CreateContentEncoding(IClassFactory classFactory)
		{
			// JSON encoding is used when no class is configured or the configured one fails to
			// load.
			return CreateServiceByPolicy<IContentEncodingService>(classFactory) ?? new ContentEncodingServiceJson();
		}

		private static void UpdateGenericEnvironmentInformation(IClassFactory factory, GenericEnvironmentInformation info)
		{
			System.Reflection.Assembly assembly =
				System.Reflection.Assembly.GetEntryAssembly() ?? System.Reflection.Assembly.GetExecutingAssembly();
			if (assembly != null)
			{
				info.AppVersion = assembly.GetName().Version;
			}

			SharedSettings sharedSettings = factory.CreatePolicy<SharedSettings>();
			if (sharedSettings != null)
			{
				bool? verifySSL = sharedSettings.GetBoolPolicySetting("VerifySSL");
				// Only an explicit VerifySSL changes the flag. For example, VerifySSL=false sets
				// AllowInsecureHttps=true, and an unset value leaves it as it was.
				if (verifySSL.HasValue)
				{
					info.AllowInsecureHttps = !verifySSL.Value;
				}

				info.VerboseLoggingEnabled = sharedSettings.IsVerboseLoggingEnabled;
			}
		}
		#endregion

		public void Preregister()
		{
			// An existing ClassFactory is kept; one is created only when none exists.
			if (!ClassFactory.HasInstance)
			{
				ClassFactory.Instance = new ClassFactory(WindowsClassFactory.Instance.SettingsProvider, null);
			}
		}
	}
}
