using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Threading;

namespace SelveNor.WinUI.Localization
{
	/// <summary>
	/// Gives the localization of a resource type: the values of the registered loaders, the first
	/// loader with a value winning, and then the type's own embedded resources.
	/// </summary>
	public class LocalizationFactory : ILocalizationFactory
	{
		private readonly List<Converter<Type, ILocalization>> factories = new List<Converter<Type, ILocalization>>();
		private readonly Dictionary<string, CachedResourceSet> embeddedResources = new Dictionary<string, CachedResourceSet>();
		private int version;

		public static LocalizationFactory Instance { get; } = new LocalizationFactory();

		/// <summary>
		/// Gets or sets whether a localization asks its loaders again on every call instead of
		/// keeping what they gave for the current UI culture.
		/// </summary>
		public bool NoCache { get; set; }

		/// <summary>
		/// Gets or sets the filter branding the texts of the localizations.
		/// </summary>
		public IBrandingFilter BrandingFilter { get; set; }

		public void RegisterLocalizationFactory(Converter<Type, ILocalization> factory, bool insertFirst)
		{
			lock (factories)
			{
				factories.Insert(insertFirst ? 0 : factories.Count, factory);
				version++;
			}
		}

		public ILocalization GetLocalization(Type resourceType)
		{
			return new TypeLocalization(this, resourceType);
		}

		/// <summary>
		/// Creates the sources of the type for the culture, in the order they are asked.
		/// </summary>
		private ILocalization[] CreateSources(Type resourceType, CultureInfo culture)
		{
			Converter<Type, ILocalization>[] loaders;
			lock (factories)
				loaders = factories.ToArray();

			var sources = loaders.Select(loader => loader(resourceType)).Where(source => source != null).ToList();
			sources.Add(new LocalizationByResourceSet(GetEmbeddedResources(resourceType, culture), WinFormPropertyController.Instance) { ResourceSetCulture = culture });
			return sources.ToArray();
		}

		/// <summary>
		/// Reads the embedded resources of the type (its resource class's ResourceManager, or the
		/// .resx of a form or control), the values of the culture before those of its parents.
		/// </summary>
		private CachedResourceSet GetEmbeddedResources(Type resourceType, CultureInfo culture)
		{
			var key = resourceType.AssemblyQualifiedName + "|" + culture.Name;
			lock (embeddedResources)
			{
				CachedResourceSet result;
				if (embeddedResources.TryGetValue(key, out result))
					return result;

				result = new CachedResourceSet();
				var manager = GetResourceManager(resourceType);
				for (var current = culture; ; current = current.Parent)
				{
					try
					{
						var resourceSet = manager.GetResourceSet(current, true, false);
						if (resourceSet != null)
						{
							foreach (DictionaryEntry entry in resourceSet)
							{
								if (!result.Contains((string)entry.Key))
									result.SetValue((string)entry.Key, entry.Value);
							}
						}
					}
					catch (MissingManifestResourceException)
					{
						// A type without resources of this culture has no values here.
					}
					if (current.Equals(CultureInfo.InvariantCulture))
						break;
				}
				embeddedResources[key] = result;
				return result;
			}
		}

		private static ResourceManager GetResourceManager(Type resourceType)
		{
			var property = resourceType.GetProperty("ResourceManager", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
			if (property != null && typeof(ResourceManager).IsAssignableFrom(property.PropertyType))
				return (ResourceManager)property.GetValue(null, null);
			return new ComponentResourceManager(resourceType);
		}

		/// <summary>
		/// The localization of one type: its sources are taken again when the UI culture or the
		/// registered loaders change, or on every call under <see cref="NoCache"/>.
		/// </summary>
		private sealed class TypeLocalization : ILocalization
		{
			private readonly LocalizationFactory _factory;
			private readonly Type _resourceType;
			private IBrandingFilter _filter;
			private object[] _propertyProviders;
			private ILocalization[] _sources;
			private CultureInfo _culture;
			private int _version;

			public TypeLocalization(LocalizationFactory factory, Type resourceType)
			{
				_factory = factory;
				_resourceType = resourceType;
			}

			private ILocalization[] Sources
			{
				get
				{
					var culture = Thread.CurrentThread.CurrentUICulture;
					var sources = _sources;
					if (sources == null || _factory.NoCache || !culture.Equals(_culture) || _version != _factory.version)
					{
						_version = _factory.version;
						sources = _factory.CreateSources(_resourceType, culture);
						foreach (var source in sources)
						{
							source.SetFilter(_filter ?? _factory.BrandingFilter);
							source.SetPropertyProviders(_propertyProviders);
						}
						_culture = culture;
						_sources = sources;
					}
					return sources;
				}
			}

			public object GetObject(string propertyName)
			{
				return Sources.Select(source => source.GetObject(propertyName)).FirstOrDefault(value => value != null);
			}

			public string GetString(string propertyName)
			{
				foreach (var source in Sources)
				{
					// A loader that keeps texts as objects only (a text file, for one) is read through GetObject.
					var value = source.GetString(propertyName) ?? (_filter ?? _factory.BrandingFilter).BrandValue(source.GetObject(propertyName) as string) as string;
					if (value != null)
						return value;
				}
				return null;
			}

			public bool ApplyResources(object value, string objectName)
			{
				return ApplyResources(value, objectName, null);
			}

			public bool ApplyResources(object value, string objectName, string text)
			{
				// The embedded resources (the last source) go first with the given text; each loader
				// then applies over them, so the first loader has the last word.
				var sources = Sources;
				var applied = false;
				for (var i = sources.Length - 1; i >= 0; i--)
					applied |= i == sources.Length - 1 ? sources[i].ApplyResources(value, objectName, text) : sources[i].ApplyResources(value, objectName);
				return applied;
			}

			public void SetFilter(IBrandingFilter filter)
			{
				_filter = filter;
				foreach (var source in _sources ?? new ILocalization[0])
					source.SetFilter(filter);
			}

			public void SetPropertyProviders(params object[] value)
			{
				_propertyProviders = value;
				foreach (var source in _sources ?? new ILocalization[0])
					source.SetPropertyProviders(value);
			}
		}
	}
}
