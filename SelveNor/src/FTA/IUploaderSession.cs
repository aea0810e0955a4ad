/*
 * Declares the same four members as IUploadSession, but as a separate type, so implementing one
 * does not implement the other.
 */
using System;

namespace SelveNor.FTA {
	public interface IUploaderSession : IDisposable {
		void DeleteAttachment(string id);
		void Restart();
		IResetHandler ResetKeyHandler { get; }
		string UploadAttachment(UploadAttachmentSession uploadSession, UploadAttachmentCallback callback, CancelUploadHandler cancelUploadDelegate);
	}
}
