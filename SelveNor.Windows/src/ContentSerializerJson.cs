/*
 * Writes a JSON object to a TextWriter one field at a time. The constructor opens the object, plus
 * an inner object when a root field name is given. Each Write call adds a comma-separated field,
 * and Dispose writes the matching closing braces and flushes. Values are turned into JSON text
 * with the shared JavaScriptSerializer, and string values pass through Settings.Sanitize when
 * Settings is set. Dispose must run after the last field, or the output is left unterminated.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace SelveNor
{
    sealed class ContentSerializerJson : IContentSerializer, IDisposable {
        private readonly TextWriter _writer;
        private readonly string finalizeSerialization;

        /// <summary>
        /// With rootFieldName "user" the writer receives {"user":{ and Dispose later closes with
        /// }}; with no root name it receives { and closes with }.
        /// </summary>
        public ContentSerializerJson(TextWriter writer, string rootFieldName) {
            _writer = writer;
            _writer.Write("{");
            if (!string.IsNullOrEmpty(rootFieldName)) {
                WriteField(_writer, rootFieldName, "{");
                finalizeSerialization = "}}";
            } else
                finalizeSerialization = "}";
        }

        /// <summary>
        /// Tracks whether a comma is needed. The root field is written through the static
        /// WriteField and leaves this flag alone, so the first body field still gets no comma.
        /// </summary>
        private bool firstField = true;
        private void WriteCommaBeforeField() {
            if (firstField)
                firstField = false;
            else
                _writer.Write(",");
        }

        public void Dispose() {
            _writer.Write(finalizeSerialization);
            _writer.Flush();
        }

        /// <summary>
        /// The name is placed between quotes as it stands, so it must not contain characters that
        /// need JSON escaping; the value must already be JSON text.
        /// </summary>
        private static void WriteField(TextWriter writer, string fieldName, string serializedValue) {
            writer.Write(string.Format(System.Globalization.CultureInfo.InvariantCulture, "\"{0}\":{1}", fieldName, serializedValue));
        }
        /// <summary>
        /// A null sequence writes the field as null instead of as an array.
        /// </summary>
        private static void SerializeArrayField(TextWriter writer, string fieldName, IEnumerable<string> values) {
            var serializedArray = values == null ? "null" : ToJson(values.ToArray());
            WriteField(writer, fieldName, serializedArray);
        }
        public static string SerializeArrayField(string fieldName, IEnumerable<string> values) {
            using (var writer = new StringWriter(System.Globalization.CultureInfo.InvariantCulture)) {
                SerializeArrayField(writer, fieldName, values);
                return writer.ToString();
            }
        }

        private static string ToJson(object value) {
            return ResponseContentParserJson.JsonSerialize(value);
        }

        /// <summary>
        /// A null sequence writes nothing at all, which differs from the static overload that
        /// writes null.
        /// </summary>
        public void WriteArray(string fieldName, string elementName, IEnumerable<string> values) {
            if (values != null) {
                WriteCommaBeforeField();
                SerializeArrayField(_writer, fieldName, values);
            }
        }

        [DependencyInjection]
        public ISelveNorServiceRequestSettings Settings { get; set; }

        /// <summary>
        /// A null string is skipped, so the field is absent from the output rather than written as
        /// null.
        /// </summary>
        public void WriteField(string fieldName, string value, TextMode textMode) {
            if (value != null) {
                WriteCommaBeforeField();
                var serializedText = Settings == null ? value : Settings.Sanitize(value, textMode);
                WriteField(_writer, fieldName, ToJson(serializedText));
            }
        }

        public void WriteField(string fieldName, int value) {
            WriteCommaBeforeField();
            WriteField(_writer, fieldName, ToJson(value));
        }

        public void WriteField(string fieldName, bool value) {
            WriteCommaBeforeField();
            WriteField(_writer, fieldName, ToJson(value));
        }
    }
}
