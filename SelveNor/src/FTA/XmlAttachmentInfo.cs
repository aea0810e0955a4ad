/*
 * An attachment record as named in the XML and data-contract forms, with a helper that turns its
 * Url text into an absolute Uri.
 */
using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace SelveNor.FTA
{
	[DataContract]
	[XmlRoot("attachment")]
	public class XmlAttachmentInfo
	{
		[XmlElement("filename")]
		[DataMember(Name = "filename")]
		public string FileName { get; set; }

		[XmlElement("size")]
		[DataMember(Name = "size")]
		public long Size { get; set; }

		[XmlElement("content_type")]
		[DataMember(Name = "content_type")]
		public string ContentType { get; set; }

		[XmlElement("checksum")]
		[DataMember(Name = "checksum")]
		public string Checksum { get; set; }

		[XmlElement("crc32")]
		[DataMember(Name = "crc32")]
		public string Crc32 { get; set; }

		[XmlElement("url")]
		[DataMember(Name = "url")]
		public string Url { get; set; }

		public Uri ResolveUri()
		{
			Uri result;
			// Returns null for a missing, relative or malformed URL instead of throwing, so
			// callers must check the result.
			if (!string.IsNullOrEmpty(Url) && Uri.TryCreate(Url, UriKind.Absolute, out result))
				return result;

			return null;
		}
	}
}
