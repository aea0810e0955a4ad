/*
 * Builds the exceptions the rest of the code throws for transparent errors, server replies, upload
 * failures and unparseable responses, and reads the upload error code back. Unexpected-response
 * messages embed the raw response text through Messages format strings.
 */
using System;
using System.IO;
using Messages = SelveNor.WinUI.Base.Messages;
using WinUiSettings = SelveNor.WinUI.Base.Settings;

namespace SelveNor
{
    internal class ExceptionFactory : IExceptionFactory
    {
        public Exception CreateTransparentException(string message, ExceptionType type)
        {
            // Only the two listed types are mapped; any other value raises ArgumentException with
            // the enum name as its message.
            switch (type)
            {
                case ExceptionType.Transparent:
                    return new TransparentException(message);
                case ExceptionType.ClientReported:
                    return new FTA.ServerReportedException(message);
                default:
                    throw new ArgumentException(type.ToString(), "type");
            }
        }

        public Exception CreateServerException(string message, HttpResponseData serverResponse)
        {
            return new FTA.ServerReportedException(message, serverResponse.Response);
        }

        public Exception CreateUploadException(ErrorInfo errorInfo, Exception ex)
        {
            // The error code is copied onto the exception so GetUploadErrorCode can read it back
            // later.
            return new UploadException(errorInfo.ErrorMessage, ex) { ErrorCode = errorInfo.ErrorCode };
        }

        public Exception CreateUnexpectedResponseExceptionWithComment(HttpResponseData response, string comment, Exception innerException)
        {
            var message = Utils.Format(Messages.CannotParseXmlResponseWithReason, comment, response.Response);
            // The inner exception is attached only when one is given; both branches keep the raw
            // response text on the exception.
            return innerException == null ? new UnexpectedResponseException(message, response.Response) : new UnexpectedResponseException(message, innerException, response.Response);
        }

        public Exception CreateUnexpectedResponseException(HttpResponseData response, Exception innerException)
        {
            var message = Utils.Format(Messages.CannotParseXmlResponseNoReason, response.Response);

            if (innerException == null)
                return new UnexpectedResponseException(message, response.Response);
            else
                return new UnexpectedResponseException(message, innerException, response.Response);
        }

        public UploadErrorCode? GetUploadErrorCode(Exception exception)
        {
            var uploadException = exception as UploadException;
            // Returns null for null input or for any exception that is not an UploadException.
            return uploadException != null ? (UploadErrorCode?)uploadException.ErrorCode : null;
        }

        public FileNotFoundException CreateFileNotFoundException(FTA.ILocalFileInfo file)
        {
            if (file == null)
                throw new ArgumentNullException("file");
            // Throws rather than returns. The message comes from a default FileNotFoundException,
            // so it is the standard system text, and the file's path becomes FileName.
            throw new FileNotFoundException(new FileNotFoundException().Message, file.FilePath);
        }
    }
}
