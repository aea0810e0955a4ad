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
        public ValueKey(string name) : this(name, null)
        {
        }

        public ValueKey(string name, string xpath)
        {
            Name = name;
            XPath = xpath;
        }

        public string Name { get; }

        public string XPath { get; }

        /// <summary>
        /// Gets the keys to look up, in order: the XPath, then the name.
        /// </summary>
        public IEnumerable<string> AllKeys
        {
            get
            {
                var keys = new List<string>(2);
                if (!string.IsNullOrEmpty(XPath)) keys.Add(XPath);
                if (!string.IsNullOrEmpty(Name) && !string.Equals(Name, XPath, StringComparison.OrdinalIgnoreCase)) keys.Add(Name);
                return keys;
            }
        }

        public static implicit operator ValueKey(string name)
        {
            return new ValueKey(name);
        }

        public override string ToString()
        {
            return string.IsNullOrEmpty(XPath) || string.Equals(Name, XPath, StringComparison.OrdinalIgnoreCase) ? Name : Name + " (" + XPath + ")";
        }
    }
}
