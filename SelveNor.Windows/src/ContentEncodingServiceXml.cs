using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Serialization;
using SelveNor.FTA;

namespace SelveNor
{
	public class ContentEncodingServiceXml : IContentEncodingService
	{
		/// <seealso cref="IContentEncodingService.RequestContentType"/>
		public string RequestContentType
		{
			get { return "text/xml"; }
		}

		/// <seealso cref="IContentEncodingService.CreateContentSerializer"/>
		public IContentSerializer CreateContentSerializer(string rootElementName, TextWriter writer)
		{
			var instance = new ContentSerializerXml(writer, rootElementName);
			// The serializer gets its injected properties, such as Settings, here; without Buildup
			// no sanitizing happens.
			ClassFactory.Instance.Buildup(instance);
			return instance;
		}

		/// <seealso cref="IContentEncodingService.AttachmentServiceRelativeUrl"/>
		public string AttachmentServiceRelativeUrl
		{
			get { return "attachments.xml"; }
		}

		/// <seealso cref="IContentEncodingService.CreateContentArray"/>
		public string CreateContentArray(string rootElementName, string elementName, string[] values)
		{
			return ContentSerializerXml.CreateArrayXml(rootElementName, elementName, values);
		}

		/// <seealso cref="IContentEncodingService.Deserialize{T}"/>
		public T Deserialize<T>(string response)
		{
			using (var reader = new StringReader(response))
			{
				var ser = new XmlSerializer(typeof (T));
				return (T) ser.Deserialize(reader);
			}
		}

		public static IResponseContentParser CreateXmlParser(HttpResponseData response, bool rethrowLoadException)
		{
			var responseStr = response.Response;
			// Only a reply whose first non-whitespace character is '<' is loaded as XML; anything
			// else gives null without trying to parse.
			if (Regex.IsMatch(responseStr, @"^\s*<", RegexOptions.Singleline))
			{
				var xmlDoc = new XmlDocument();
				try
				{
					xmlDoc.LoadXml(responseStr);
					return new ResponseContentParserXml(xmlDoc);
				}
				catch (XmlException)
				{
					// When rethrowLoadException is false, malformed XML falls through and null is
					// returned, just as for non-XML text.
					if (rethrowLoadException)
						throw;
				}
			}
			return null;
		}

		/// <seealso cref="IContentEncodingService.CreateParser"/>
		public IResponseContentParser CreateParser(HttpResponseData response)
		{
			// A non-XML reply yields an empty parser instead of null, while malformed XML still
			// throws because rethrow is on.
			return CreateXmlParser(response, true) ?? new ResponseContentParserXml();
		}

		/// <summary>
		/// Parses the response of GetAvailableAttachments
		/// </summary>
		/// <param name="response">The HttpResponseData as received by the framework</param>
		/// <returns>The result of the response</returns>
		public UploadedAttachmentInfo[] ParseGetAvailableAttachmentsResponse(HttpResponseData response)
		{
			// No empty-string check happens here, unlike ParseGetChunksResponse, so an empty reply
			// makes Deserialize throw.
			using (var reader = new StringReader(response.Response))
			{
				var serializer = new XmlSerializer(typeof(UploadedAttachmentsXml));
				var info = (UploadedAttachmentsXml) serializer.Deserialize(reader);
				if (info != null && info.Attachments != null)
				{
					return info.Attachments.Select(a => a.Info).ToArray();
				}
			}
			// Null means either no reply object or no attachment elements; callers cannot tell
			// these apart.
			return null;
		}

		/// <seealso cref="IContentEncodingService.ParseGetChunksResponse"/>
		public ChunkInfoElement[] ParseGetChunksResponse(HttpResponseData response)
		{
			var responseMessage = response.Response;
			// An empty or null reply returns null before the serializer runs, since deserializing
			// it would throw.
			if (string.IsNullOrEmpty(responseMessage))
			{
				return null;
			}

			using (var reader = new StringReader(responseMessage))
			{
				var chunksSerializer = new XmlSerializer(typeof (ChunkDataXml));
				var chunksResult = (ChunkDataXml) chunksSerializer.Deserialize(reader);

				if (chunksResult != null && chunksResult.Chunks != null)
				{
					return chunksResult.Chunks
						.Select(c => new ChunkInfoElement {Id = c.Id, Size = c.Size}).ToArray();
				}
			}
			return null;
		}
	}

	/// <summary>
	/// Each repeated attachment element maps to one array item, with no wrapping list element.
	/// </summary>
	[Serializable, XmlRoot("attachments")]
	public class UploadedAttachmentsXml
	{
		[XmlElement("attachment")]
		public UploadedAttachmentInfoXml[] Attachments { get; set; }
	}

	[Serializable]
	public class UploadedAttachmentInfoXml
	{
		/// <summary>
		/// The XML setters write straight into this one info object, so Info returns the filled-in
		/// result without copying.
		/// </summary>
		public UploadedAttachmentInfo Info
		{
			get { return info; }
		}

		[XmlElement("id")]
		public string Id
		{
			get { return info.Id; }
			set { info.Id = value; }
		}
		[XmlElement("filename")]
		public string FileName
		{
			get { return info.FileName; }
			set { info.FileName = value; }
		}

		[XmlElement("size")]
		public long Size
		{
			get { return info.Size; }
			set { info.Size = value; }
		}

		[XmlElement("content_type")]
		public string ContentType
		{
			get { return info.ContentType; }
			set { info.ContentType = value; }
		}

		[XmlElement("checksum")]
		public string Checksum
		{
			get { return info.Checksum; }
			set { info.Checksum = value; }
		}

		[XmlElement("crc32")]
		public string Crc32
		{
			get { return info.Crc32; }
			set { info.Crc32 = value; }
		}

		/// <summary>
		/// Which checksum algorithm is being used for the attachment.
		/// </summary>
		public HashAlgorithm HashAlgorithm
		{
			// There is no XmlElement attribute, so the serializer uses the property name as the
			// element name.
			get { return info.HashAlgorithm; }
			set { info.HashAlgorithm = value; }
		}

		private readonly UploadedAttachmentInfo info = new UploadedAttachmentInfo();
	}

	/// <summary>
	/// This class is a serialization wrapper for a file upload chunks list.
	/// </summary>
	[XmlRoot("chunks")]
	[Serializable]
	public class ChunkDataXml
	{
		/// <summary>
		/// Gets or sets and array of chunks associated with  attachments
		/// in sequence.
		/// </summary>
		[XmlElement("chunk")]
		public ChunkInfoElementXml[] Chunks { get; set; }
	}

	/// <summary>
	/// This class is a serialization wrapper for a single chunk element
	/// </summary>
	[Serializable]
	public struct ChunkInfoElementXml
	{
		/// <summary>
		/// Gets or sets Chunk Id
		/// </summary>
		[XmlElement("id")]
		public int Id { get; set; }

		/// <summary>
		/// Gets or sets Chunk size in bytes
		/// </summary>
		[XmlElement("size")]
		public long Size { get; set; }
	}
}
