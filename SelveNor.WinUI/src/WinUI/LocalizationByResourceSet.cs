using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;

namespace SelveNor.WinUI.Localization
{
	/// <summary>
	/// Localization read from one resource set whose entries are named like the entries of a
	/// form's .resx: "name.Property" sets that property of the object applied as "name".
	/// </summary>
	public class LocalizationByResourceSet : ILocalization
	{
		private readonly IDataResourceSet _resourceSet;
		private readonly ILocalizationPropertyController _controller;
		private IBrandingFilter _filter;
		private object[] _propertyProviders;

		public LocalizationByResourceSet(IDataResourceSet resourceSet, ILocalizationPropertyController controller)
		{
			_resourceSet = resourceSet;
			_controller = controller;
		}

		/// <summary>
		/// Gets or sets the culture the resource set was combined for.
		/// </summary>
		public CultureInfo ResourceSetCulture { get; set; }

		public object GetObject(string propertyName)
		{
			return _resourceSet.GetValue(propertyName);
		}

		public string GetString(string propertyName)
		{
			return _filter.BrandValue(GetObject(propertyName) as string) as string;
		}

		public bool ApplyResources(object value, string objectName)
		{
			return ApplyResources(value, objectName, null);
		}

		public bool ApplyResources(object value, string objectName, string text)
		{
			// A missing list view group or the like is passed as null: nothing to apply.
			if (value == null)
				return false;

			var applied = false;
			var prefix = objectName + ".";
			var providers = _controller.FindProviders(_propertyProviders, _filter).ToList();
			foreach (var entry in _resourceSet.AllCachedValues)
			{
				if (!entry.Key.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
					continue;

				var property = entry.Key.Substring(prefix.Length);
				var isText = property.Equals("Text", StringComparison.OrdinalIgnoreCase);
				if (isText && text != null)
					continue;

				var provider = providers.FirstOrDefault(p => Provides(p.Provider, property));
				if (provider != null)
				{
					// The provider brands the value itself.
					provider.SetValue(value, entry.Value);
					applied = true;
				}
				else
				{
					var resource = _filter.BrandValue(entry.Value);
					if (isText)
						_controller.ApplyText(value, resource as string);
					applied |= SetProperty(value, property, resource);
				}
			}

			if (text != null)
			{
				text = (string)_filter.BrandValue(text);
				_controller.ApplyText(value, text);
				SetProperty(value, "Text", text);
				applied = true;
			}
			return applied;
		}

		public void SetFilter(IBrandingFilter filter)
		{
			_filter = filter;
		}

		public void SetPropertyProviders(params object[] value)
		{
			_propertyProviders = value;
		}

		private static bool Provides(object provider, string property)
		{
			return TypeDescriptor.GetAttributes(provider).OfType<ProvidePropertyAttribute>()
				.Any(a => a.PropertyName.Equals(property, StringComparison.OrdinalIgnoreCase));
		}

		/// <summary>
		/// Sets the property when it is writable and of the value's type; an unchanged value is not
		/// written again, so a control does not lay out for nothing.
		/// </summary>
		private static bool SetProperty(object target, string name, object value)
		{
			var property = TypeDescriptor.GetProperties(target).Find(name, true);
			if (property == null || property.IsReadOnly)
				return false;
			if (value == null ? property.PropertyType.IsValueType : !property.PropertyType.IsInstanceOfType(value))
				return false;

			if (!Equals(property.GetValue(target), value))
				property.SetValue(target, value);
			return true;
		}
	}
}
