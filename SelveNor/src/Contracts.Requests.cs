using System;
using System.Xml.Serialization;

namespace SelveNor
{
    /// <summary>
    /// Contains information about a specific SelveNorClient connection, including the services and API keys available for that site.
    /// </summary>
    [Serializable]
    public struct ServiceInfo : IEquatable<ServiceInfo>
    {
        /// <summary>
        /// When registering a SelveNorClient with a CredentialStore, this service key identifies the client.
        /// </summary>
        public string ServiceKey { get; set; }


        /// <summary>
        /// API key associated with the client site.
        /// </summary>
        public string APIKey { get; set; }


        /// <summary>
        /// Equality is ordinal and case-sensitive on both strings; two null values count as equal,
        /// so a default ServiceInfo equals another default one.
        /// </summary>
        public bool Equals(ServiceInfo other)
        {
            // Object.Equals and GetHashCode are not overridden here, so boxed comparisons and
            // hashed collections do not use this rule.
            return ServiceKey == other.ServiceKey && APIKey == other.APIKey;
        }
    }
}
