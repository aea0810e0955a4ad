/*
 * Connects settings objects to the single shared combined value provider. Update gives a settings
 * object that provider before running ClassFactory buildup on it. UpdateFromXmlResponse turns a
 * server response into XML and installs that document in the same provider, so every settings
 * object wired by Update sees it on later lookups.
 */
using System;
using System.Xml;
using SelveNor.Settings.ValueProviders;

namespace SelveNor.Settings
{
    public class SettingsProviderWorker : ISettingsProviderWorker
    {
        private readonly SharedSettingsCombinedValueProvider valueProvider = SharedSettingsCombinedValueProvider.Instance;

        public SharedSettingsCombinedValueProvider ValueProvider
        {
            get
            {
                return valueProvider;
            }
        }

        public void Update(SharedSettings settings)
        {
            if (settings == null)
            {
                throw new ArgumentNullException("settings");
            }
            // Rejected above when null, so the provider is always assigned before buildup runs.
            settings.Settings = valueProvider;
            ClassFactory.Instance.Buildup(settings);
        }

        public XmlDocument UpdateFromXmlResponse(IResponseContentParser response)
        {
            // The cast throws InvalidCastException when the parser does not also implement
            // IResponseContentXmlConverter.
            XmlDocument doc = ((IResponseContentXmlConverter)response).ConvertResponseToXmlDocument();
            // Replaces any XML source installed by an earlier response.
            valueProvider.UpdateXml(doc);
            return doc;
        }
    }
}
