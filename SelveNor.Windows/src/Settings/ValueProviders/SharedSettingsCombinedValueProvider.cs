/*
 * Resolves setting lookups through an ordered chain of sources. The chain is an XML-response
 * provider, present only after UpdateXml has run, followed by the registry root provider. Each
 * typed getter returns the first result whose HasValue is true and otherwise falls back to the
 * default of its ValueSet type. BeginInit and EndInit pass through the same chain. All of this
 * state lives in one static instance.
 */
using System.Collections.Generic;
using System.Xml;


namespace SelveNor.Settings.ValueProviders
{
    public class SharedSettingsCombinedValueProvider : ISharedSettingsValueProvider
    {
        /// <summary>
        /// Created eagerly; with the private constructor below, this is the only instance.
        /// </summary>
        private static SharedSettingsCombinedValueProvider _instance = new SharedSettingsCombinedValueProvider();

        /// <summary>
        /// Null until UpdateXml runs, and skipped by AllProviders while null.
        /// </summary>
        private SharedSettingsXmlResponseProvider xmlProvider;

        private SharedSettingsCombinedValueProvider() {}

        /// <summary>
        /// Gets the instance.
        /// </summary>
        /// <value>
        /// The instance.
        /// </value>
        public static SharedSettingsCombinedValueProvider Instance
        {
            get
            {
                return _instance;
            }
        }

        /// <summary>
        /// Begins the initialize.
        /// </summary>
        public void BeginInit()
        {
            // Before any UpdateXml call this reaches only the registry provider.
            foreach (ISharedSettingsValueProvider v in AllProviders)
            {
                v.BeginInit();
            }
        }

        /// <summary>
        /// Ends the initialize.
        /// </summary>
        public void EndInit()
        {
            // If UpdateXml runs between BeginInit and EndInit, the new XML provider receives
            // EndInit without having received BeginInit.
            foreach (ISharedSettingsValueProvider v in AllProviders)
            {
                v.EndInit();
            }
        }

        /// <summary>
        /// The iterator is lazy, so xmlProvider is read on each enumeration and a replaced document
        /// takes effect on the next lookup.
        /// </summary>
        private IEnumerable<ISharedSettingsValueProvider> AllProviders
        {
            get
            {
                if(xmlProvider != null)
                {
                    yield return xmlProvider;
                }
                // The registry is always consulted last, making it the fallback.
                yield return SharedSettingsRegistryValueProvider.RootInstance;
                yield break;
            }
        }

        internal void UpdateXml(XmlDocument doc)
        {
            // The previous document is discarded, not merged.
            xmlProvider = new SharedSettingsXmlResponseProvider(doc);
        }

        /// <summary>
        /// Gets the value.
        /// </summary>
        /// <param name="key">The key.</param>
        public ValueSet<object> GetValue(ValueKey key)
        {
            foreach (ISharedSettingsValueProvider v in AllProviders)
            {
                ValueSet<object> result = v.GetValue(key);
                // For example, if the XML source has no value for a key but the registry does, the
                // XML result fails this check and the registry's result is returned.
                if (result.HasValue)
                {
                    return result;
                }
            }
            // Reached only when no source in the chain has the key.
            return default(ValueSet<object>);
        }

        /// <summary>
        /// Gets the value bool.
        /// </summary>
        /// <param name="key">The key.</param>
        public ValueSet<bool?> GetValueBool(ValueKey key)
        {
            foreach (ISharedSettingsValueProvider v in AllProviders)
            {
                // Same first-match rule as GetValue, using each source's boolean lookup.
                ValueSet<bool?> result = v.GetValueBool(key);
                if (result.HasValue)
                {
                    return result;
                }
            }
            return default(ValueSet<bool?>);
        }

        /// <summary>
        /// Gets the value int32.
        /// </summary>
        /// <param name="key">The key.</param>
        public ValueSet<int?> GetValueInt32(ValueKey key)
        {
            foreach (ISharedSettingsValueProvider v in AllProviders)
            {
                // Same first-match rule, using each source's Int32 lookup.
                ValueSet<int?> result = v.GetValueInt32(key);
                if (result.HasValue)
                {
                    return result;
                }
            }
            return default(ValueSet<int?>);
        }

        /// <summary>
        /// Gets the value array.
        /// </summary>
        /// <param name="key">The key.</param>
        public ValueSet<string[]> GetValueArray(ValueKey key)
        {
            foreach (ISharedSettingsValueProvider v in AllProviders)
            {
                // The first source holding the key supplies the whole array; arrays from different
                // sources are not combined.
                ValueSet<string[]> result = v.GetValueArray(key);
                if (result.HasValue)
                {
                    return result;
                }
            }
            return default(ValueSet<string[]>);
        }
    }
}
