using System;

namespace SelveNor
{
    public struct HttpResponseData : IEquatable<HttpResponseData>
    {
        public string Response { get; set; }
        public string ContentType { get; set; }
        public int StatusCode { get; set; }
        public string StatusDescription { get; set; }


        /// <summary>
        /// Retrieves the string representation of the response.
        /// </summary>
        public override string ToString()
        {
            // Returns null when no body was set, as in default(HttpResponseData).
            return Response;
        }


        /// <summary>
        /// Compares this object to another of the same type for value equality
        /// </summary>
        public override bool Equals(object obj)
        {
            // Null or any other type yields false.
            return obj is HttpResponseData && this.Equals((HttpResponseData)obj);
        }

        /// <summary>
        /// Compares this structure against another of the same type for value equality.
        /// </summary>
        public  bool Equals(HttpResponseData other)
        {
            // Strings compare ordinally and case-sensitively; two null fields count as equal.
            return this.Response == other.Response && this.ContentType == other.ContentType && this.StatusCode == other.StatusCode && this.StatusDescription == other.StatusDescription;
        }

        /// <summary>
        /// Generates a value hash code
        /// </summary>
        public override int GetHashCode()
        {
            // Hashing only the body agrees with Equals, since equal results always share a body.
            // Results differing only in status or content type share a hash, and a null body
            // hashes to 0.
            return Response != null ? Response.GetHashCode() : 0;
        }

        /// <summary>
        /// Compares two instances for equality
        /// </summary>
        public static bool operator ==(HttpResponseData value1, HttpResponseData value2)
        {
            return value1.Equals(value2);
        }

        /// <summary>
        /// Compares two instances for inequality
        /// </summary>
        public static bool operator !=(HttpResponseData value1, HttpResponseData value2)
        {
            return !value1.Equals(value2);
        }
    }
}
