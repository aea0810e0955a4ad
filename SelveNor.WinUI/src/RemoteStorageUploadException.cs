/*
 * Defines a serializable upload exception on top of TransparentException, with the usual
 * constructor set, including the protected serialization constructor.
 */
using System;
using System.Runtime.Serialization;
using System.Text;

namespace SelveNor
{
    [Serializable]
    public class RemoteStorageUploadException : TransparentException
    {
        /// <summary>
        /// Builds a readable message by walking the InnerException chain. The first exception's
        /// text follows an "Exception:" heading and each deeper one follows "Inner exception:". For
        /// a header H with exception A wrapping B, the result is H, Exception:, A's message, Inner
        /// exception:, B's message. With a null innerException only H and a newline remain.
        /// </summary>
        public static RemoteStorageUploadException CreateWithTextStack(string errorHeader, Exception innerException)
        {
            var message = new StringBuilder(errorHeader);
            message.AppendLine();
            var ex = innerException;
            var first = true;
            while (ex != null)
            {
                if (first)
                {
                    message.AppendLine("Exception:\r\n\r\n");
                    first = false;
                }
                else
                {
                    message.AppendLine("Inner exception:\r\n\r\n");
                }

                message.AppendLine(ex.Message);
                ex = ex.InnerException;
            }

            return new RemoteStorageUploadException(message.ToString(), innerException);
        }

        public RemoteStorageUploadException()
        {
        }

        public RemoteStorageUploadException(string message)
            : base(message)
        {
        }

        public RemoteStorageUploadException(string message, Exception innerEx)
            : base(message, innerEx)
        {
        }
        protected RemoteStorageUploadException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
