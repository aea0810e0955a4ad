/*
 * Declares an internal, disposable contract for one upload request. The request holds a URL and
 * takes file or chunk data. It writes a body of known length to a stream and raises a progress
 * event. It can be cancelled through a handler and parses the response into attachment info.
 */
using System;
using System.IO;

namespace SelveNor.FTA {
	internal interface IUploadInterface : IDisposable {
		string RequestUrl { get; }

		void UpdateRequest(IHttpRequestService request);

		CancelUploadHandler CancelUploadHandler { get; set; }

		void SetChunkData(string fileAlias, int chunkNumber, int chunkCount);

		void ClearChunkData();

		void WriteFile(string sourceFilePath, ChunkInfoElement? chunkInfo);

		bool Canceled { get; }

		long ContentLength { get; }

		event EventHandler<UploadFileEventArgs> UploadFileInProgress;

		void WriteTo(Stream stream);

		string FileAlias { get; set; }

		UploadedAttachmentInfo ReadAttachmentInfo(HttpResponseData httpResponseData);

		string CheckChunkRequestUrl(ChunkInfoElement chunkInfo);
	}
}
