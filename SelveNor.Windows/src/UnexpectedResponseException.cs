#if !FullNet
#define SIMPLENET
#endif

#if SIMPLENET
using SelveNor.WinCF.SystemClasses;
#else
using System.Runtime.Serialization;
#endif

using System.Security;

namespace SelveNor
{
    /// <summary>
    /// Exception that indicates a problem with an unexpected answer
    /// </summary>
    [System.SerializableAttribute()]
    public class UnexpectedResponseException : TransparentException
    {
        private readonly string _response;
        private const string Response_Field = "Response";

        internal UnexpectedResponseException(string message, System.Exception innerEx, string response)
            : base(message, innerEx)
        {
            _response = response;
        }
        internal UnexpectedResponseException(string message, string response)
            : base(message)
        {
            _response = response;
        }
        /// <summary>
        /// Instantiates a new <see cref="UnexpectedResponseException"/>
        /// </summary>
        public UnexpectedResponseException()
        {
        }
        /// <summary>
        /// Instantiates a deserialized <see cref="UnexpectedResponseException"/>
        /// </summary>
        protected UnexpectedResponseException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            if (info == null)
            {
                throw new System.ArgumentNullException("info");
            }
            _response = info.GetString(Response_Field);
        }
        /// <summary>
        /// Instantiates a new <see cref="UnexpectedResponseException"/>
        /// </summary>
        public UnexpectedResponseException(string message)
            : base(message)
        {
        }
        /// <summary>
        /// Instantiates a new <see cref="UnexpectedResponseException"/>
        /// </summary>
        public UnexpectedResponseException(string message, System.Exception innerEx)
            : base(message, innerEx)
        {
        }

        /// <summary>
        /// Gets the un-expected response
        /// </summary>
        public string Response
        {
            get { return _response; }
        }
        /// <summary>
        /// Fills up serialization data
        /// </summary>
        [SecurityCritical]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue(Response_Field, _response);
            base.GetObjectData(info, context);
        }
    }
}
