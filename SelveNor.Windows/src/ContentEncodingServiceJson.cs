/*
 * Supplies the JSON form of the content encoding service. Request bodies are written with
 * ContentSerializerJson, and responses are read through ResponseContentParserJson. Attachment and
 * chunk listings are mapped from the parsed JSON into info objects. CreateParser picks a parser
 * from the response content type and falls back to JSON when the XML parser returns null.
 */
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using SelveNor.FTA;

namespace SelveNor {
    public class ContentEncodingServiceJson : IContentEncodingService {

        public string RequestContentType {
            get { return "application/json"; }
        }

        public string AttachmentServiceRelativeUrl {
            get { return "attachments.json"; }
        }

        /// <summary>
        /// Yields an object holding a single array field; for example, root "ids" with values a and
        /// b gives {"ids":["a","b"]}.
        /// </summary>
        public string CreateContentArray(string rootElementName, string elementName, string[] values) {
            return "{" + ContentSerializerJson.SerializeArrayField(rootElementName, values) + "}";
        }

        public IContentSerializer CreateContentSerializer(string rootElementName, TextWriter writer) {
            var result = new ContentSerializerJson(writer, rootElementName);
            // The serializer's Settings property is marked for injection; while it stays null,
            // text values are written without sanitizing.
            ClassFactory.Instance.Buildup(result);
            return result;
        }

        public IResponseContentParser CreateParser(HttpResponseData response) {
            // A content type containing "/json" or "+json" goes to the JSON parser; other types
            // try the XML parser first.
            if (Regex.IsMatch(response.ContentType ?? "", @"(/json|\+json)"))
                return CreateJsonParser(response);
            return ContentEncodingServiceXml.CreateXmlParser(response, false) ?? CreateJsonParser(response);
        }

        private static ResponseContentParserJson CreateJsonParser(HttpResponseData response) {
            return new ResponseContentParserJson(response.Response);
        }


        /// <summary>
        /// NumberStyles.None accepts only plain digits, so "-5", " 12", "1,000", null and values
        /// beyond long's range all give 0.
        /// </summary>
        private static long ParseLong(string value) {
            long result;
            if (value != null && long.TryParse(value, NumberStyles.None, CultureInfo.InvariantCulture, out result))
                return result;
            return 0;
        }

        /// <summary>
        /// Entries with an empty or missing id are dropped, and a size that is absent or not plain
        /// digits becomes 0.
        /// </summary>
        public UploadedAttachmentInfo[] ParseGetAvailableAttachmentsResponse(HttpResponseData response) {
            return CreateJsonParser(response).SelectNodes("attachments", "").Select(p =>
                new UploadedAttachmentInfo {
                    Id = p.GetData("id"),
                    Checksum = p.GetData("checksum"),
                    ContentType = p.GetData("content_type"),
                    Crc32 = p.GetData("crc32"),
                    FileName = p.GetData("filename"),
                    Size = ParseLong(p.GetData("size"))
                }).Where(p => !string.IsNullOrEmpty(p.Id)).ToArray();
        }

        /// <summary>
        /// Chunks whose size is missing, unparsable or zero are dropped, and an id that does not
        /// parse becomes 0.
        /// </summary>
        public ChunkInfoElement[] ParseGetChunksResponse(HttpResponseData response) {
            return CreateJsonParser(response).SelectNodes("chunks", "").Select(p =>
                new ChunkInfoElement {
                    Id = (int)ParseLong(p.GetData("id")),
                    Size = ParseLong(p.GetData("size"))
                }).Where(p => p.Size > 0).ToArray();
        }

        /// <summary>
        /// Uses DataContractJsonSerializer over the UTF-8 bytes of the text, so T must be a
        /// data-contract-compatible type.
        /// </summary>
        public T Deserialize<T>(string response) {
            return ResponseContentParserJson.JsonDeserialize<T>(response);
        }
    }
}
