using System;
using System.Collections.Generic;

namespace SelveNor
{
    /// <summary>
    /// Key of a policy value: the setting name and, optionally, the XPath of the value in the
    /// server settings document.
    /// </summary>
    public struct ValueKey
    {
        private readonly string name;
        private readonly string xpath;

        public ValueKey(string name) : this(name, null)
        {
        }

        public ValueKey(string name, string xpath)
        {
            this.name = name;
            this.xpath = xpath;
        }

        /// <summary>
        /// Gets the keys to look up, in order: the XPath, then the name.
        /// </summary>
        public IEnumerable<string> AllKeys
        {
            get
            {
                var keys = new List<string>(2);
                if (!string.IsNullOrEmpty(xpath)) keys.Add(xpath);
                if (!string.IsNullOrEmpty(name) && !string.Equals(name, xpath, StringComparison.OrdinalIgnoreCase)) keys.Add(name);
                return keys;
            }
        }

        public static implicit operator ValueKey(string name)
        {
            return new ValueKey(name);
        }

        public override string ToString()
        {
            return string.IsNullOrEmpty(xpath) || string.Equals(name, xpath, StringComparison.OrdinalIgnoreCase) ? name : name + " (" + xpath + ")";
        }
    }
}
