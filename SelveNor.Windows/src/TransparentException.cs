/*
 * Defines an exception type that adds no members of its own. It passes every argument to Exception
 * and keeps the serialization constructor so instances can still be serialized.
 */
using System;
using System.Runtime.Serialization;

namespace SelveNor
{
    [Serializable()]
    public class TransparentException : Exception
    {
        public TransparentException() : base() { }
        public TransparentException(string message) : base(message) { }
        public TransparentException(string message, Exception innerEx) : base(message, innerEx) { }

        protected TransparentException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

}
