/*
 * Wraps an XPath navigator over one response XML node and answers path queries against it,
 * returning either strings or nested wrappers for repeated child elements. The public constructor
 * creates the navigator once from the given node. SelectNodes wraps each matched child navigator
 * through the private constructor, so later reads on that wrapper are relative to the child. A
 * default value has no navigator: IsEmpty reports this, and the read methods then return null or
 * nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.XPath;

namespace SelveNor
{
    public struct ResponseContentParserXml : IResponseContentParser, IEquatable<ResponseContentParserXml>, IResponseContentXmlConverter
    {
        private readonly XPathNavigator navigator;

        public ResponseContentParserXml(IXPathNavigable element)
        {
            if (element == null)
            {
                throw new ArgumentNullException("element");
            }

            this.navigator = element.CreateNavigator();
        }

        public XmlDocument ConvertResponseToXmlDocument()
        {
            var xmlDocument = new XmlDocument();
            // A null resolver keeps LoadXml from fetching external entities or DTDs that the text
            // references.
            xmlDocument.XmlResolver = null;
            // Re-parses the navigator's OuterXml, so the result is a separate document rooted at
            // the current node rather than a live view of the source.
            xmlDocument.LoadXml(this.navigator.OuterXml);
            return xmlDocument;
        }

        private ResponseContentParserXml(XPathNavigator navigator)
        {
            this.navigator = navigator;
        }

        public override bool Equals(object obj)
        {
            return (obj is ResponseContentParserXml) && this.Equals((ResponseContentParserXml)obj);
        }

        public override int GetHashCode()
        {
            if (this.navigator != null)
            {
                return this.navigator.GetHashCode();
            }

            return 0;
        }

        public bool Equals(ResponseContentParserXml other)
        {
            // Compares navigator references only. Two wrappers built separately over the same node
            // are unequal because each holds its own navigator, while two default values are
            // equal.
            return (object)this.navigator == (object)other.navigator;
        }

        public static bool operator ==(ResponseContentParserXml value1, ResponseContentParserXml value2)
        {
            return value1.Equals(value2);
        }

        public static bool operator !=(ResponseContentParserXml value1, ResponseContentParserXml value2)
        {
            return !value1.Equals(value2);
        }

        public bool IsEmpty
        {
            get
            {
                return (navigator == null);
            }
        }

        public string[] ReadErrors()
        {
            var nav = this.navigator;
            if (nav == null)
            {
                return null;
            }

            var errors = new List<string>();

            // Stores values trimmed and skips blank ones and duplicates, so " A " and "A" yield a
            // single entry, kept in first-seen order.
            Action<string> addValue = delegate(string value)
            {
                if (!string.IsNullOrWhiteSpace(value))
                {
                    var trimmed = value.Trim();
                    if (!errors.Contains(trimmed))
                    {
                        errors.Add(trimmed);
                    }
                }
            };

            foreach (var error in SelectValues("errors/error"))
            {
                addValue(error);
            }

            // "error/message" is read only when "errors/error" produced no non-blank text.
            if (errors.Count == 0)
            {
                foreach (var error in SelectValues("error/message"))
                {
                    addValue(error);
                }
            }

            if (errors.Count > 0)
            {
                return errors.ToArray();
            }

            // Returns null rather than an empty array when no error text was found.
            return null;
        }

        private IEnumerable<string> SelectValues(string xpath)
        {
            return this.SelectNavigators(xpath).Select(n => n.Value);
        }

        private IEnumerable<XPathNavigator> SelectNavigators(string xpath)
        {
            foreach (XPathNavigator navigator in this.navigator.Select(xpath))
            {
                yield return navigator;
            }
        }

        public string GetData(string path)
        {
            if (navigator == null)
            {
                return null;
            }

            // Value is the concatenated text of the first match, or null when nothing matches.
            return SelectValues(path).FirstOrDefault();
        }

        public IEnumerable<IResponseContentParser> SelectNodes(string collectionFieldPath, string elementName)
        {
            if (this.navigator != null)
            {
                // For example, "items" and "item" become "items/item". The query runs only when
                // the result is enumerated.
                var path = string.Concat(collectionFieldPath, "/", elementName);

                foreach (XPathNavigator nav in this.navigator.Select(path))
                {
                    yield return new ResponseContentParserXml(nav);
                }
            }
        }
    }
}
