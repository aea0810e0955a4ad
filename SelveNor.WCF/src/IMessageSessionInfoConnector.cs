using System;

namespace SelveNor.WCF
{
    /// <summary>
    /// WCF Connections used to Attach Files into Outlook Message
    /// </summary>
    public interface IMessageSessionInfoConnector : IDisposable
    {
        /// <summary>
        /// When createSession is false a session may not exist yet.
        /// </summary>
        UploadSessionInfo GetSession(bool createSession);

        bool HasSession();

        void DropSession();

        void AddFile(FileSourceInfo file);

        void RemoveFile(FileSourceInfo file);

        void AddResend(ResendFileInfo fileInfo);

        void RemoveResend(ResendFileInfo fileInfo);
    }
}
