/*
 * Wraps an XPathNavigator as a value-type parser whose equality is navigator reference equality. A
 * default instance has no navigator, and its reads return null or nothing. ReadErrors gathers
 * distinct trimmed texts from errors/error and falls back to error/message. SelectNodes yields
 * child parsers over cloned navigators.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.XPath;

namespace SelveNor
{
	public struct XmlParseNode : IXmlParser, IEquatable<XmlParseNode> {
		readonly XPathNavigator navigator;

		public XmlParseNode(IXPathNavigable element) {
			if (element == null)
				throw new ArgumentNullException("element");

			this.navigator = element.CreateNavigator();
		}

		/// <summary>
		/// Stores the given navigator as is, so SelectNodes must hand it a clone.
		/// </summary>
		XmlParseNode(XPathNavigator navigator) {
			this.navigator = navigator;
		}

		public override bool Equals(object obj) {
			return obj is XmlParseNode && Equals((XmlParseNode)obj);
		}

		public override int GetHashCode() {
			if (navigator != null)
				return navigator.GetHashCode();
			return 0;
		}

		public bool Equals(XmlParseNode other) {
			// Compares references, so two default instances are equal, but two navigators on the
			// same node are not.
			return (navigator == other.navigator);
		}

		public static bool operator ==(XmlParseNode value1, XmlParseNode value2) {
			return value1.Equals(value2);
		}

		public static bool operator !=(XmlParseNode value1, XmlParseNode value2) {
			return !value1.Equals(value2);
		}

		public bool IsEmpty {
			get { return navigator == null; }
		}

		public string[] ReadErrors() {
			if (navigator == null)
				return null;
			var errors = new List<string>();
			// Skips blank values and duplicates after trimming, so "a" and " a " count once.
			Action<string> add = value => {
				if (string.IsNullOrWhiteSpace(value)) return;
				var trimmed = value.Trim();
				if (!errors.Contains(trimmed))
					errors.Add(trimmed);
			};
			foreach (var value in SelectValues("errors/error"))
				add(value);
			// Reads error/message only when errors/error gave no usable text.
			if (errors.Count == 0)
				foreach (var value in SelectValues("error/message"))
					add(value);
			if (errors.Count > 0)
				return errors.ToArray();
			// Returns null rather than an empty array when no errors are found.
			return null;
		}

		private IEnumerable<string> SelectValues(string xpath) {
			return SelectNavigators(xpath).Select(n => n.Value);
		}

		private IEnumerable<XPathNavigator> SelectNavigators(string xpath) {
			// Needs a non-null navigator, so callers check for null before calling here.
			foreach (XPathNavigator n in navigator.Select(xpath))
				yield return n;
		}

		public string[] ParseList(string path) {
			var value = GetData(path);
			if (!string.IsNullOrEmpty(value))
				return value.Split(new[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries);
			return null;
		}

		public string GetData(string path) {
			if (navigator == null)
				return null;
			// Returns the first match's string value, or null when nothing matches.
			return SelectValues(path).FirstOrDefault();
		}

		public IEnumerable<IXmlParser> SelectNodes(string path) {
			if (navigator != null)
				foreach (XPathNavigator n in navigator.Select(path))
					yield return new XmlParseNode(n.Clone());
		}
	}
}
