#if !FullNet
#define SIMPLENET
#endif

using System;

#if SIMPLENET
using SelveNor.WinCF.SystemClasses;
#else
using System.Runtime.Serialization;
#endif

namespace SelveNor
{
    /// <summary>
    /// An exception that occured while uploading files
    /// </summary>
    [System.SerializableAttribute()]
    public class UploadException : TransparentException
    {
        const string FieldErrorCode = "ErrorCode";

        /// <summary>
        /// Instantiates a new <see cref="UploadException"/>
        /// </summary>
        public UploadException()
        {
        }

        /// <summary>
        /// Instantiates a new <see cref="UploadException"/>
        /// </summary>
        public UploadException(string message)
            : base(message)
        {
        }
        /// <summary>
        /// Instantiates a new <see cref="UploadException"/>
        /// </summary>
        public UploadException(string message, System.Exception baseEx)
            : base(message, baseEx)
        {
        }
        /// <summary>
        /// Instantiates a deserialized <see cref="UploadException"/>
        /// </summary>
        protected UploadException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            ErrorCode = (UploadErrorCode)info.GetValue(FieldErrorCode, typeof(UploadErrorCode));
        }
        /// <summary>
        /// Returns a symbol if known or none
        /// </summary>
        public UploadErrorCode ErrorCode { get; internal set; }

        /// <summary>
        /// Fills up serialization data
        /// </summary>
        [System.Security.SecurityCritical]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue(FieldErrorCode, ErrorCode, typeof(UploadErrorCode));
            base.GetObjectData(info, context);
        }
    }
}
