using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml;

namespace SelveNor
{
	/// <summary>
	/// A serializer for request content written in XML syntax (for use on POST requests).
	/// </summary>
	public sealed class ContentSerializerXml : IContentSerializer
	{
		private static string XmlEncode(string text)
		{
			// A single shared document is used only as an escaping helper; the element is never
			// added to it.
			var element = EncodeDoc.CreateElement("x");
			element.InnerText = text;
			// InnerXml of an element holding text gives the escaped form, for example "a<b"
			// becomes "a&lt;b".
			return element.InnerXml;
		}
		private readonly TextWriter _writer;
		private readonly bool _disposeWriter;
		private readonly string _rootElementName;
		private static readonly XmlDocument EncodeDoc = new XmlDocument();

		/// <seealso cref="IDisposable.Dispose"/>
		public void Dispose()
		{
			// Finish by closing the XML document off.
			_writer.Write(string.Format(CultureInfo.InvariantCulture, "</{0}>", _rootElementName));
			if (_disposeWriter)
			{
				_writer.Flush();
				_writer.Dispose();
			}
		}

		public ContentSerializerXml(TextWriter writer, string rootElementName)
			: this(writer, rootElementName, false)
		{
		}

		public ContentSerializerXml(TextWriter writer, string rootElementName, bool disposeWriter)
		{
			_writer = writer;
			_rootElementName = rootElementName;
			_disposeWriter = disposeWriter;

			// The root start tag is written at construction, so every field written afterwards
			// lands inside it.
			_writer.Write(string.Format(CultureInfo.InvariantCulture, "<{0}>", _rootElementName));
		}

		private ISelveNorServiceRequestSettings settings;
		/// <summary>
		/// Property to inject the settings into this object using dependency injection
		/// </summary>
		[DependencyInjection]
		public ISelveNorServiceRequestSettings Settings
		{
			get { return settings; }
			set { settings = value; }
		}

		/// <summary>
		/// Create a serializer holding its content in memory.
		/// </summary>
		public ContentSerializerXml(string rootElementName) : this(new StringWriter(CultureInfo.InvariantCulture), rootElementName, true)
		{
		}

		/// <summary>
		/// Returns the content so it can be entered into the POST request.
		/// </summary>
		public override string ToString()
		{
			return _writer.ToString();
		}

		private static void WriteXmlEncoded(TextWriter writer, string tag, string encodedValue)
		{
			// The tag is written as given, so field names must already be valid XML names.
			writer.Write(string.Format(CultureInfo.InvariantCulture, "<{0}>{1}</{0}>", tag, encodedValue));
		}

		private void WriteXml(TextWriter writer, string tag, string value, TextMode textMode)
		{
			// Without injected Settings the value is only escaped, not sanitized.
			var sanitized = Settings == null ? value : Settings.Sanitize(value, textMode);
			var encodedValue = XmlEncode(sanitized);
			WriteXmlEncoded(writer, tag, encodedValue);
		}

		private static void WriteXml(TextWriter writer, string tag, bool value)
		{
			WriteXmlEncoded(writer, tag, value ? "true" : "false");
		}

		private static void WriteXmlIfPresent(TextWriter writer, string tag, bool? value)
		{
			if (value.HasValue)
				WriteXml(writer, tag, value.Value);
		}

		/// <summary>
		/// Writes a boolean value as a field item with the default encoding mode.
		/// </summary>
		public void WriteField(string fieldName, bool value)
		{
			WriteXml(_writer, fieldName, value);
		}

		/// <summary>
		/// Writes a string value as a field item with the specified encoding mode.
		/// </summary>
		public void WriteField(string fieldName, string value, TextMode textMode)
		{
			// A null string writes no element at all rather than an empty one.
			if (value != null)
				WriteXml(_writer, fieldName, value, textMode);
		}

		/// <seealso cref="IContentSerializer.WriteField(string,int)"/>
		public void WriteField(string fieldName, int value)
		{
			// The "0" format with invariant culture gives plain digits, for example -42 becomes
			// "-42".
			WriteField(fieldName, value.ToString("0", CultureInfo.InvariantCulture), TextMode.Unknown);
		}

		/// <seealso cref="IContentSerializer.WriteArray"/>
		public void WriteArray(string fieldName, string elementName, IEnumerable<string> values)
		{
			_writer.Write(CreateArrayXml(fieldName, elementName, values));
		}

		internal static string CreateArrayXml(string fieldName, string elementName, IEnumerable<string> values)
		{
			var doc = new XmlDocument();
			var root = doc.CreateElement(fieldName);
			doc.AppendChild(root);
			// The root has type="array" so the server can tell a list from a single field even
			// with zero or one item.
			root.SetAttribute("type", "array");

			if (values != null)
				foreach (var value in values)
				{
					var element = doc.CreateElement(elementName);
					// Setting InnerText escapes the value; a null value gives an empty element.
					element.InnerText = value;
					root.AppendChild(element);
				}

			return root.OuterXml;
		}
	}
}
