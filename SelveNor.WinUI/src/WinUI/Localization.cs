using System;
using System.Collections.Generic;

namespace SelveNor.WinUI.Localization
{
	/// <summary>
	/// A source of localized values for one resource type: texts, images and the resources of the
	/// controls of a form, named like the entries of the form's .resx ("btnOk.Text", "$this.Text").
	/// </summary>
	public interface ILocalization
	{
		/// <summary>
		/// Gets the value stored under the name, or null when this source has none.
		/// </summary>
		object GetObject(string propertyName);

		/// <summary>
		/// Gets the text stored under the name, branded, or null when this source has none.
		/// </summary>
		string GetString(string propertyName);

		/// <summary>
		/// Applies the resources named "objectName.Property" to the properties of the value.
		/// </summary>
		/// <returns>true when a resource was applied.</returns>
		bool ApplyResources(object value, string objectName);

		/// <summary>
		/// Applies the resources named "objectName.Property" to the value; the text is applied as
		/// its Text in place of the own "objectName.Text" of the resources it reads.
		/// </summary>
		/// <returns>true when a resource or the text was applied.</returns>
		bool ApplyResources(object value, string objectName, string text);

		/// <summary>
		/// Sets the filter that brands the texts this source gives.
		/// </summary>
		void SetFilter(IBrandingFilter filter);

		/// <summary>
		/// Sets the extender providers (a ToolTip, for example) whose properties, such as
		/// "btnOk.ToolTip", are applied through the provider.
		/// </summary>
		void SetPropertyProviders(params object[] value);
	}

	/// <summary>
	/// Takes the loaders that give an <see cref="ILocalization"/> for a resource type.
	/// </summary>
	public interface ILocalizationFactory
	{
		/// <summary>
		/// Registers a loader; it returns null for a type it has no localization for.
		/// </summary>
		/// <param name="factory">The loader.</param>
		/// <param name="insertFirst">true to ask this loader before those already registered.</param>
		void RegisterLocalizationFactory(Converter<Type, ILocalization> factory, bool insertFirst);
	}

	/// <summary>
	/// Applies localized values to the objects of one UI technology.
	/// </summary>
	public interface ILocalizationPropertyController
	{
		/// <summary>
		/// Applies the text to the value.
		/// </summary>
		void ApplyText(object value, string text);

		/// <summary>
		/// Gives the extender providers among the objects that this controller can apply values through.
		/// </summary>
		IEnumerable<ActionProviderData> FindProviders(object[] propertyProviders, IBrandingFilter brandingFilter);
	}

	/// <summary>
	/// An extender provider and the action that applies a value through it to an object.
	/// </summary>
	public class ActionProviderData
	{
		/// <summary>
		/// Gets or sets the provider, such as a ToolTip.
		/// </summary>
		public object Provider { get; set; }

		/// <summary>
		/// Gets or sets the action applying a value (second argument) to an object (first argument).
		/// </summary>
		public Action<object, object> SetValue { get; set; }
	}

	/// <summary>
	/// Replaces the product's branding information in texts.
	/// </summary>
	public interface IBrandingFilter
	{
		string ReplaceBrandingInformation(string value);
	}

	public static class BrandingFilterExtensions
	{
		/// <summary>
		/// Brands a text value; other values, and every value when there is no filter, are returned as they are.
		/// </summary>
		public static object BrandValue(this IBrandingFilter filter, object value)
		{
			var text = value as string;
			return filter != null && text != null ? filter.ReplaceBrandingInformation(text) : value;
		}
	}
}
