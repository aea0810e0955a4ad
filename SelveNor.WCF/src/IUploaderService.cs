/*
 * Declares the duplex WCF contract that clients call to run uploads: starting sessions, querying
 * and cancelling them, building file links, sending messages and stopping the agent.
 * IUploaderServiceCallback is named as the callback contract, so a client channel needs a callback
 * instance for the service to call back on.
 */
namespace SelveNor.WCF
{
    using System;
    using System.ServiceModel;

    [ServiceContract(CallbackContract = typeof(IUploaderServiceCallback))]
    public interface IUploaderService
    {
        [OperationContract]
        bool ShowInterface();

        [OperationContract]
        void Ping();

        [OperationContract]
        ShowConfigResult DisplayConfigDialog(bool inSync);

        [OperationContract]
        Guid[] UploadAttachments(SessionInfo sessionInfo, FileSourceInfo[] files, ResendFileInfo[] resendFiles);

        [OperationContract]
        Guid[] Upload(UploadSessionInfo sessionInfo);

        [OperationContract]
        UploadInitializedStatusFile[] UploadAttachmentsWithStatus(SessionInfo sessionInfo, FileSourceInfo[] files, ResendFileInfo[] resendFiles);

        [OperationContract]
        Guid CreateFileLinkSession(FileSourceInfo[] files, object statusObject);

        [OperationContract]
        string CreateFileLinkUrl(CreateFileLinkParameters parameters);

        [OperationContract]
        void CancelUpload(Guid[] elementIds);

        [OperationContract]
        void CancelSessions(Guid[] sessionIds);

        /// <summary>
        /// MessageParameter fixes the wire name as sessionIDs, so renaming the C# parameter leaves
        /// the message unchanged. The same applies to RemoveAttachments and to msgInfo in
        /// SendMessage.
        /// </summary>
        [OperationContract]
        UploadStatusSession[] QuerySessionStatus([MessageParameter(Name = "sessionIDs")] Guid[] sessionIds);

        /// <summary>
        /// This operation is one-way: the caller does not wait for the service to finish and gets
        /// no reply or fault back.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void RefreshInfo();

        [OperationContract]
        void RemoveAttachments([MessageParameter(Name = "sessionIDs")] Guid[] sessionIds, string[] attachmentsIds);

        [OperationContract]
        bool SendMessage(Guid sessionId, [MessageParameter(Name = "msgInfo")] SendMessageInfo messageInfo, UploadOptions uploadOptions, bool actualSendEmail);

        [OperationContract]
        string[] ValidateRecipients(string[] recipients);

        [OperationContract]
        string VerifyVersion(string clientVersion, string parameters);

        [OperationContract]
        void TerminateAgent();
    }
}
