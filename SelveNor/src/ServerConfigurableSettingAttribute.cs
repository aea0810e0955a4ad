using System;

namespace SelveNor
{
    /// <summary>
    /// Marks a settings property whose value can be set by a server or local policy. The policy
    /// worker reads the value under the property name and, if given, the XPath.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = true, Inherited = true)]
    public class ServerConfigurableSettingAttribute : Attribute
    {
        public ServerConfigurableSettingAttribute()
        {
            SetDefaultValue = true;
        }

        public ServerConfigurableSettingAttribute(string xpath) : this()
        {
            XPath = xpath;
        }

        /// <summary>
        /// Gets the XPath (or plain key name) of the value in the server settings.
        /// </summary>
        public string XPath { get; private set; }

        /// <summary>
        /// Gets or sets '|'-separated pairs "version|xpath": the xpath is used instead of XPath
        /// while the server version is below the version.
        /// </summary>
        public string LegacyVersionData { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the property is reset to its default when no
        /// policy value exists.
        /// </summary>
        public bool SetDefaultValue { get; set; }

        /// <summary>
        /// Gets or sets the default used when no policy value exists and the property has no
        /// DefaultValueAttribute.
        /// </summary>
        public object DefaultValue { get; set; }

        /// <summary>
        /// Gets or sets the name of a private bool field that is set when a policy value was applied.
        /// </summary>
        public string TrackIsEnforcedVarName { get; set; }
    }

    /// <summary>
    /// A server configurable string array; a plain text value is split on ValueSeparators.
    /// </summary>
    public class ServerConfigurableStringArraySettingAttribute : ServerConfigurableSettingAttribute
    {
        public ServerConfigurableStringArraySettingAttribute(string xpath) : base(xpath)
        {
        }

        /// <summary>
        /// Gets or sets the characters that separate the items of a text value.
        /// </summary>
        public string ValueSeparators { get; set; }
    }

    /// <summary>
    /// A server configurable value read as a number and multiplied by Factor.
    /// </summary>
    public class ServerConfigurableNumericSettingAttribute : ServerConfigurableSettingAttribute
    {
        public ServerConfigurableNumericSettingAttribute(string xpath) : base(xpath)
        {
            Factor = 1;
        }

        /// <summary>
        /// Gets or sets the factor the server value is multiplied by, for example 1024 for MB to KB.
        /// </summary>
        public int Factor { get; set; }
    }

    /// <summary>
    /// Lower limit of a numeric policy value; a smaller value is replaced by DefaultValue.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
    public sealed class AllowedRangeAttribute : Attribute
    {
        public int Min { get; set; }

        /// <summary>
        /// Gets or sets the value used instead of one below Min. When it is itself below Min, the
        /// property's DefaultValueAttribute, else Min, is used.
        /// </summary>
        public int DefaultValue { get; set; }
    }

    /// <summary>
    /// Marks a property that <see cref="IClassFactory.Buildup"/> fills with a service.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
    public sealed class DependencyInjectionAttribute : Attribute
    {
    }
}
