/*
 * Supplies setting values read from an XML response document. Keys containing "/" are evaluated as
 * XPath against the document and converted according to the node's type attribute. The constructor
 * also parses a key=value text block from the custom settings node, and those lines serve as a
 * fallback for any key name. GetValue performs the lookup, and the typed getters convert its
 * result, returning an empty ValueSet when the value is missing or cannot be converted.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Text;
using System.Globalization;

namespace SelveNor
{
    class SharedSettingsXmlResponseProvider : ISharedSettingsValueProvider
    {
        private XmlDocument xml;
        /// <summary>
        /// Keys are case-insensitive; the dictionary is filled once by the constructor.
        /// </summary>
        private Dictionary<string, string> customLines = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        public SharedSettingsXmlResponseProvider(XmlDocument doc)
        {
            xml = doc;
            // client_custom_settings takes precedence; custom_settings is read only when the
            // former is absent.
            XmlNode customNode = doc.SelectSingleNode("user/client_custom_settings") ?? doc.SelectSingleNode("user/custom_settings");
            if (customNode != null)
            {
                string customValue = customNode.InnerText;
                if(!string.IsNullOrEmpty(customValue) && !string.IsNullOrEmpty(customValue))
                {
                    // Splitting on each character of Environment.NewLine with empty entries
                    // removed also drops blank lines.
                    foreach (string line in customValue.Split(Environment.NewLine.ToCharArray(), StringSplitOptions.RemoveEmptyEntries))
                    {
                        // The split happens at the first '=' only, so "Mode = a=b" gives key
                        // "Mode" and value "a=b"; lines without '=' are skipped.
                        string[] keyValueCandidate = line.Split(new []{'='}, 2);
                        if (keyValueCandidate.Length == 2)
                        {
                            string keyCandidate = keyValueCandidate[0].Trim();
                            // The first occurrence wins, and keys that differ only in case count
                            // as duplicates.
                            if (!customLines.ContainsKey(keyCandidate))
                            {
                                customLines.Add(keyCandidate, keyValueCandidate[1].Trim());
                            }
                        }
                    }
                }
            }
        }
        #region ISharedSettingsValueProvider Members
        public void BeginInit()
        {
        }

        public void EndInit()
        {
        }

        struct XmlNodeSourceInfo
        {
            public XmlNode Node;

            public XmlNodeSourceInfo(XmlNode node)
            {
                Node = node;
            }
            /// <summary>
            /// Only Element ancestors are added, so the document node is skipped: element "b"
            /// inside root element "a" gives "xml:a/b".
            /// </summary>
            public override string ToString()
            {
                StringBuilder path = new StringBuilder(Node.Name);
                for (XmlNode parent = Node.ParentNode; parent != null; parent = parent.ParentNode)
                {
                    if (parent.NodeType == XmlNodeType.Element)
                    {
                        path.Insert(0, '/');
                        path.Insert(0, parent.Name);
                    }
                }
                path.Insert(0, "xml:");

                return path.ToString();
            }
        }

        /// <summary>
        /// Returns null when the key is absent; the source text is "CustomLine:" followed by the
        /// key.
        /// </summary>
        private ValueSet<object>? GetCustomValue(string keyName)
        {
            if (customLines.ContainsKey(keyName))
            {
                return new ValueSet<object>(customLines[keyName] ?? "", string.Format(CultureInfo.CurrentCulture, "CustomLine:{0}", keyName));
            }
            else
            {
                return null;
            }
        }

        public ValueSet<object> GetValue(ValueKey key)
        {
            // Keys are tried in AllKeys order, and for each key the XML lookup comes before the
            // custom line of the same name; the first hit is returned.
            foreach (string keyName in key.AllKeys)
            {
                if (keyName.Contains("/"))
                {
                    XmlNode node = xml.SelectSingleNode(keyName);
                    if (node != null)
                    {
                        string value = node.InnerText;
                        string type = node.Attributes["type"] == null ? null : node.Attributes["type"].Value;
                        switch (type)
                        {
                            case "bool":
                            case "boolean":
                                // Only exact lowercase "true" or "false" match; "True" or "1"
                                // leaves the switch and falls through to the custom-line lookup.
                                switch (value)
                                {
                                    case "true":
                                        return new ValueSet<object>(true, new XmlNodeSourceInfo(node));
                                    case "false":
                                        return new ValueSet<object>(false, new XmlNodeSourceInfo(node));
                                }
                                break;
                            case "integer":
                                uint u;
                                // NumberStyles.None accepts digits only: "42" gives 42u, while "
                                // 42", "-1" or "+5" fail and fall through.
                                if (uint.TryParse(value, NumberStyles.None, CultureInfo.InvariantCulture, out u))
                                {
                                    return new ValueSet<object>(u, new XmlNodeSourceInfo(node));
                                }
                                break;
                            case "array":
                                List<string> values = new List<string>();
                                // Only child elements are counted and empty ones are left out, so
                                // an array node can yield an empty array.
                                foreach (XmlElement childNode in node.SelectNodes("*"))
                                {
                                    string childValue = childNode.InnerText;
                                    if (!string.IsNullOrEmpty(childValue))
                                    {
                                        values.Add(childValue);
                                    }
                                }
                                return new ValueSet<object>(values.ToArray(), new XmlNodeSourceInfo(node));
                            default:
                                // A missing or unrecognised type returns the raw InnerText, even
                                // when it is empty.
                                return new ValueSet<object>(value, new XmlNodeSourceInfo(node));
                        }
                    }
                }
                ValueSet<object>? customValue = GetCustomValue(keyName);
                if (customValue != null)
                {
                    return (ValueSet<object>)customValue;
                }
            }
            // Reached when no key matched in the XML or the custom lines.
            return default(ValueSet<object>);
        }

        public ValueSet<bool?> GetValueBool(ValueKey keyName)
        {
            var val = GetValue(keyName);
            if(val.HasValue)
            {
                object value = val.Value;
                // Other values are read as numbers: the custom line "Flag=1" gives true and "0"
                // gives false, while "true" or "yes" fails the conversion and gives an empty
                // result.
                if(value is bool)
                {
                    return new ValueSet<bool?>((bool)value, val.SourceInfo);
                }
                try
                {
                    return new ValueSet<bool?>(Convert.ToInt32(val.Value, CultureInfo.InvariantCulture) != 0, val.SourceInfo);
                }
                catch { }
            }
            return new ValueSet<bool?>();
        }

        public ValueSet<int?> GetValueInt32(ValueKey keyName)
        {
            var val = GetValue(keyName);
            if (val.HasValue)
            {
                try
                {
                    // An "integer" node above int.MaxValue, such as 3000000000, overflows the
                    // conversion and gives an empty result.
                    return new ValueSet<int?>(Convert.ToInt32(val.Value, CultureInfo.InvariantCulture), val.SourceInfo);
                }
                catch { }
            }
            return new ValueSet<int?>();
        }

        public ValueSet<string[]> GetValueArray(ValueKey keyName)
        {
            var val = GetValue(keyName);
            if (val.HasValue)
            {
                // Only "array"-typed XML nodes produce string[]; plain strings and custom lines
                // give an empty result.
                string[] strArray = val.Value as string[];
                if (strArray != null)
                {
                    return new ValueSet<string[]>(strArray, val.SourceInfo);
                }
            }
            return new ValueSet<string[]>();
        }

        #endregion
    }
}
