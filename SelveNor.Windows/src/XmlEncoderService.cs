/*
 * Escapes text for XML, builds a flat XML array string, and turns HTTP response text into an
 * XmlParseNode. XmlEncode reuses one shared document only to create a throwaway element, then
 * reads back its escaped InnerXml. CreateParser treats a null or whitespace-only response as no
 * content and returns an empty node.
 */
using System;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.XPath;

namespace SelveNor
{
	public class XmlEncoderService : IXmlEncoderService {
		static readonly XmlDocument EncodeDoc = new XmlDocument();

		public string XmlEncode(string text) {
			var element = EncodeDoc.CreateElement("x");
			element.InnerText = text;
			return element.InnerXml;
		}

		public string CreateArrayXml(string rootElementName, string elementName, string[] values) {
			if (values == null) throw new ArgumentNullException("values");
			var doc = new XmlDocument();
			var root = doc.CreateElement(rootElementName);
			doc.AppendChild(root);
			root.SetAttribute("type", "array");
			foreach (var v in values) {
				var element = doc.CreateElement(elementName);
				element.InnerText = v;
				root.AppendChild(element);
			}
			// Returns the root's markup with no XML declaration; for example, ("tags", "tag",
			// {"a"}) gives <tags type="array"><tag>a</tag></tags>.
			return root.OuterXml;
		}

		public IXmlParser CreateParser(HttpResponseData response) {
			var responseText = response.Response;
			if (responseText != null && !Regex.IsMatch(responseText, @"^\s*$", RegexOptions.Singleline)) {
				var doc = new XmlDocument();
				// With no resolver, LoadXml fetches no external DTDs or entities.
				doc.XmlResolver = null;
				doc.LoadXml(responseText);
				return new XmlParseNode(doc);
			}
			// The default struct has a null navigator, so the result reports IsEmpty.
			return default(XmlParseNode);
		}
	}
}
