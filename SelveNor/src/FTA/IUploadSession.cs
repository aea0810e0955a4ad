/*
 * Declares a disposable session that uploads with a progress callback and cancel handler, deletes
 * attachments, and restarts.
 */
using System;

namespace SelveNor.FTA {
	public interface IUploadSession : IDisposable {
		void DeleteAttachment(string id);
		void Restart();
		IResetHandler ResetKeyHandler { get; }
		string UploadAttachment(UploadAttachmentSession uploadSession, UploadAttachmentCallback callback, CancelUploadHandler cancelUploadDelegate);
	}
}
