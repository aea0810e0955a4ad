/*
 * Abstracts the wire format used with the server. It names the request content type, builds
 * request bodies through a serializer, and hands back a parser or typed results for responses.
 */
using System;
using System.Collections.Generic;
using System.IO;
using SelveNor.FTA;

namespace SelveNor
{
	public interface IContentEncodingService
	{
		string RequestContentType { get; }
		string CreateContentArray(string rootElementName, string elementName, string[] values);
		IResponseContentParser CreateParser(HttpResponseData response);
		IContentSerializer CreateContentSerializer(string rootElementName, TextWriter writer);

		string AttachmentServiceRelativeUrl { get; }
		T Deserialize<T>(string value);
		UploadedAttachmentInfo[] ParseGetAvailableAttachmentsResponse(HttpResponseData response);
		ChunkInfoElement[] ParseGetChunksResponse(HttpResponseData response);
	}

	#region interface IContentSerializer

	/// <summary>
	/// A serializer writes into the TextWriter it was created with and is disposable.
	/// </summary>
	public interface IContentSerializer : IDisposable
	{
		void WriteField(string fieldName, bool value);
		void WriteField(string fieldName, string value, TextMode textMode);
		void WriteArray(string fieldName, string elementName, IEnumerable<string> values);
		void WriteField(string fieldName, int value);
	}

	#endregion
}
