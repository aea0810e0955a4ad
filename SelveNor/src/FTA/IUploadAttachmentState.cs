/*
 * Keeps upload sessions per source file path. It lists, creates or picks sessions, records
 * attempts with optional chunk info, updates sessions, and drops cached data or attachments. It
 * also exposes a service-info key and checks request settings against it.
 */
namespace SelveNor.FTA {
	public interface IUploadAttachmentState {

		string CurrentServiceInfoKey { get; }

		bool IsCompatibleServiceInfoKey(ISelveNorServiceRequestSettings settings);

		UploadAttachmentSession[] GetAllSessions(string sourceFilePath);

		UploadAttachmentSession CreateNewSession(string sourceFilePath);

		UploadAttachmentSession PickOrCreateSession(string sourceFilePath, string fileAlias, bool includeFinished);

		void DropCachedInfo(string sourceFilePath);

		void RecordUploadAttempt(UploadAttachmentSession session, ChunkInfoElement? chunkInfo);

		void UpdateSession(UploadAttachmentSession session);

		void DropAttachment(string attachmentId);
	}
}
