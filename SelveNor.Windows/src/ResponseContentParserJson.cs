/*
 * Parses a JSON response body into a dictionary with JavaScriptSerializer and answers path
 * lookups, error lists, nested node selection and a conversion of the "user" object to XML. Bodies
 * that fail to parse are retried after regex fixes: an outer array wrapper is stripped, and fields
 * with no value are filled with null, for up to ten rounds. A body that still fails leaves the
 * parser empty, which IsNull reports and every lookup treats as missing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Script.Serialization;
using System.Xml;

namespace SelveNor {
    public class ResponseContentParserJson : IResponseContentParser, IResponseContentXmlConverter {
        static JavaScriptSerializer jsSer = new JavaScriptSerializer();
        /// <summary>
        /// Matches the gap after a quoted key's colon when a comma or closing brace follows it, so
        /// {"a": ,"b":1} becomes {"a":null,"b":1} after replacement.
        /// </summary>
        static Regex missingJsonValue = new Regex("(?<=\\\"\\w+\\\"\\s*:)\\s*(?=[,}])", RegexOptions.Singleline);
        /// <summary>
        /// Captures everything between an outer [ and ] anchored at both ends, so "[ {...} ]"
        /// yields "{...}" and "[null]" yields "null".
        /// </summary>
        static Regex jsonArray = new Regex("(?<=^\\s*\\[).*?(?=\\s*\\]\\s*$)", RegexOptions.Singleline);
        readonly Dictionary<string, object> _value;
        internal static string JsonSerialize(object value) {
            return jsSer.Serialize(value);
        }

        internal static T JsonDeserialize<T>(string response) {
            var serializer = new DataContractJsonSerializer(typeof(T));
            using (var ms = new MemoryStream(Encoding.UTF8.GetBytes(response)))
                return (T)serializer.ReadObject(ms);
        }

        public ResponseContentParserJson(string value)
            : this(ParseValue(value)) {

        }

        /// <summary>
        /// Builds a &lt;user&gt; element with one child per key of the "user" object. Strings
        /// become text, booleans get type="boolean", and other formattable values get
        /// type="integer" formatted as whole numbers. Enumerables get type="array" with
        /// &lt;string&gt; children. A missing or non-object "user" gives a bare &lt;user/&gt;
        /// document.
        /// </summary>
        public XmlDocument ConvertResponseToXmlDocument() {
            var xmlRes = new XmlDocument();
            var rootNode = xmlRes.CreateElement("user");
            xmlRes.LoadXml(rootNode.OuterXml); // added valid document element

            rootNode = xmlRes.DocumentElement; // fixed reference

            object userValue;
            var dict = _value != null && _value.TryGetValue("user", out userValue) ? userValue as Dictionary<string, object> : null;
            if (dict == null)
                return xmlRes;

            foreach (var item in dict) {
                // Keys are used as element names, so a key that is not a valid XML name makes
                // CreateElement throw.
                var xmlNode = xmlRes.CreateElement(item.Key);
                rootNode.AppendChild(xmlNode);
                // A null value leaves an empty element with no type attribute.
                if (item.Value != null) {
                    if (item.Value is string)
                        xmlNode.InnerText = (string)item.Value;
                    else if (item.Value is bool) {
                        xmlNode.SetAttribute("type", "boolean");
                        xmlNode.InnerText = (bool)item.Value ? "true" : "false";
                    } else {
                        var formattable = item.Value as IFormattable;
                        if (formattable != null) {
                            xmlNode.SetAttribute("type", "integer");
                            xmlNode.InnerText = formattable.ToString("0", CultureInfo.InvariantCulture);
                        } else {
                            // A nested object is also IEnumerable, but it holds no strings, so it
                            // becomes an empty type="array" element.
                            var enumerable = item.Value as System.Collections.IEnumerable;
                            if (enumerable != null) {
                                xmlNode.SetAttribute("type", "array");
                                // Only string elements are written; numbers, booleans or
                                // objects in the array are skipped.
                                foreach (string arrayElement in enumerable.OfType<string>())
                                    if (!string.IsNullOrEmpty(arrayElement)) {
                                        var arrayElementNode = xmlRes.CreateElement("string");
                                        arrayElementNode.InnerText = arrayElement;
                                        xmlNode.AppendChild(arrayElementNode);
                                    }
                            }
                        }
                    }

                }
            }


            return xmlRes;
        }



        /// <summary>
        /// These fixers are tried in turn when parsing fails; lastFixer stops the same fixer from
        /// being applied twice in a row.
        /// </summary>
        static IEnumerable<Regex> JsonFixers {
            get {
                yield return missingJsonValue;
            }
        }

        private static Dictionary<string, object> ParseValue(string value) {
            return ParseValueInner(value, lastFixer: null, depth: 0);
        }


        /// <summary>
        /// The depth limit bounds the recursion. For "[ {"a": } ]", the brackets are stripped at
        /// depth 1 and the parse fails. missingJsonValue then gives {"a":null}, which parses at
        /// depth 2.
        /// </summary>
        private static Dictionary<string, object> ParseValueInner(string value, Regex lastFixer, int depth) {
            if (depth < 10) {

                // special case for terminal [null] response
                if (!string.IsNullOrEmpty(value)) {
                    var strippedValue = jsonArray.Match(value).Value;
                    if (!string.IsNullOrEmpty(strippedValue)) {
                        return ParseValueInner(strippedValue, lastFixer: lastFixer, depth: depth + 1);
                    }
                    try {
                        return jsSer.Deserialize<Dictionary<string, object>>(value);
                    }
                    catch (InvalidOperationException) { }
                    catch (ArgumentException) { }
                }

                // Reached when the text is empty or fails to parse. A fixer result equal to the
                // input means nothing changed, so no recursion happens and null is returned.
                foreach (var fixer in JsonFixers)
                    if (fixer != lastFixer) {
                        var fixedValue = fixer.Replace(value, "null");
                        if (!string.IsNullOrWhiteSpace(fixedValue) && fixedValue != value)
                            return ParseValueInner(fixedValue, lastFixer: fixer, depth: depth + 1);
                    }
            }
            return null;
        }

        private ResponseContentParserJson(Dictionary<string, object> value) {
            _value = value;
        }

        public bool IsNull {
            get { return _value == null; }
        }

        /// <summary>
        /// Values come back through ToString, so true becomes "True", and non-integer numbers use
        /// the current culture's decimal separator.
        /// </summary>
        public string GetData(string path) {
            var result = GetDataInner(path);
            return result != null ? result.ToString() : null;
        }

        /// <summary>
        /// With path "user/id", a top level without "user" skips that first segment and looks up
        /// "id" at the top level; a missing key in any later segment returns null. If a segment's
        /// value is not an object, the loop stops and returns that value even when segments remain.
        /// </summary>
        private object GetDataInner(string path) {
            var pathItems = path.Split('/');
            var current = _value;
            object result = null;
            for (int i = 0; current != null && i < pathItems.Length; i++) {
                var key = pathItems[i];
                if (!current.ContainsKey(key)) {
                    if (i != 0)
                        return null;
                    continue; // we did not found the key at the current level; down to the next level
                }
                result = current[key];
                current = result as Dictionary<string, object>;
            }
            return result;
        }

        /// <summary>
        /// Yields the value itself when it is a string, or the string elements when it is a list;
        /// other elements are skipped.
        /// </summary>
        private IEnumerable<string> CollectStringValuesByKey(string key) {
            if (_value != null && _value.ContainsKey(key)) {
                var value = _value[key];
                var text = value as string;
                if (text != null)
                    yield return text;
                else {
                    var enumerable = value as IEnumerable;
                    if (enumerable != null)
                        foreach (var item in enumerable.OfType<string>())
                            yield return item;
                }
            }
        }


        /// <summary>
        /// Union removes exact duplicates, and the Contains check also catches entries that are
        /// equal once trimmed. The method returns null, not an empty array, when there are no
        /// errors.
        /// </summary>
        public string[] ReadErrors() {
            var errors = new List<string>();
            foreach (var item in CollectStringValuesByKey("errors").Union(CollectStringValuesByKey("error")))
                if (!string.IsNullOrWhiteSpace(item)) {
                    var errorDescription = item.Trim();
                    if (!errors.Contains(errorDescription))
                        errors.Add(errorDescription);
                }
            return errors.Count > 0 ? errors.ToArray() : null;
        }

        /// <summary>
        /// An object at the path yields one parser and a list yields one parser per object element;
        /// anything else yields nothing.
        /// </summary>
        public IEnumerable<IResponseContentParser> SelectNodes(string collectionFieldPath, string elementName) {
            var data = GetDataInner(collectionFieldPath);
            {
                var item = data as Dictionary<string, object>;
                if (item != null)
                    yield return new ResponseContentParserJson(item);
            }

            // A dictionary is also IEnumerable, but its items are key-value pairs, so this loop
            // adds nothing after the object case above.
            if (data is IEnumerable) {
                foreach (var item in (data as IEnumerable))
                    if (item is Dictionary<string, object>)
                        yield return new ResponseContentParserJson(item as Dictionary<string, object>);
            }
        }
    }
}
