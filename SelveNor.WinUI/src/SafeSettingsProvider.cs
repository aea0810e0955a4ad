/*
 * Stores application settings as child elements of a Settings root in an XML file,
 * DataFolder\SelveNor.settings. The document loads lazily on first access and stays cached. Reads
 * fall back to each property's default, and writes change the cached document, which
 * SetPropertyValues then saves whole. A static lock serializes file loads and saves across all
 * instances.
 */
using System;
using System.IO;
using System.Xml;
using System.Configuration;
using System.Collections.Specialized;
using SelveNor;
using SelveNor.Settings;

namespace SelveNor
{
	public class SafeSettingsProvider : SettingsProvider
	{
		const string SETTINGSROOT = "Settings";
		private readonly SettingsProviderFile fileSettings;

		/// <summary>
		/// Passes ApplicationName instead of name, so the provider is registered as "SelveNor"
		/// whatever name the configuration gives.
		/// </summary>
		public override void Initialize(string name, NameValueCollection config)
		{
			base.Initialize(ApplicationName, config);
		}

		public override string Name
		{
			get
			{
				return ApplicationName;
			}
		}

		public override string ApplicationName
		{
			get
			{
				return "SelveNor";
			}
			// Assignments are ignored, so Name and the file name stay fixed.
			set
			{
				//do nothing
			}
		}

		public SafeSettingsProvider()
		{
            ClassFactory.Create(out fileSettings);
		}

		private string GetAppSettingsPath()
		{
			return fileSettings.DataFolder;
		}

		private string GetAppSettingsFilename()
		{
			// Together with DataFolder this gives the path DataFolder\SelveNor.settings.
			return ApplicationName + ".settings";
		}

		public override void SetPropertyValues(SettingsContext context,
												SettingsPropertyValueCollection collection)
		{
			if (collection != null)
			{
				foreach (SettingsPropertyValue propVal in collection)
				{
					SetValue(propVal);
				}
			}
			// Saves even when collection is null, which writes the current cached document.
			SaveXml();
		}

		private void SaveXml()
		{
			// Save failures are swallowed, so callers get no sign that the file was not written.
			try
			{
                string fp = XmlPath;
                lock (saveSettingsLock)
                {
				    SettingsXML.Save(fp);
                }
            }
			catch { }
		}

		public override SettingsPropertyValueCollection GetPropertyValues(SettingsContext context,
																			SettingsPropertyCollection collection)
		{
			if (collection == null)
				throw new ArgumentNullException("collection");

			SettingsPropertyValueCollection values = new SettingsPropertyValueCollection();
			foreach (SettingsProperty setting in collection)
			{
				SettingsPropertyValue value = new SettingsPropertyValue(setting);
				// Values were just read from storage, so they start out unchanged.
				value.IsDirty = false;
				value.SerializedValue = this.GetValue(setting);
				values.Add(value);
			}
			return values;
		}

		private string XmlPath
		{
			get
			{
				return Path.Combine(GetAppSettingsPath(), GetAppSettingsFilename());
			}
		}

        /// <summary>
        /// Static, so every provider instance shares it and loads never overlap saves.
        /// </summary>
        private static Object saveSettingsLock = new Object();

		private XmlDocument m_SettingsXML = null;

		private XmlDocument SettingsXML
		{
			get
			{
				if (m_SettingsXML == null)
				{
					m_SettingsXML = new XmlDocument();
					// A null resolver keeps Load from fetching external DTDs or entities.
					m_SettingsXML.XmlResolver = null;
                    bool loaded = false;
                    bool unreadable = false;
                    try
					{
                        string fp = XmlPath;
                        lock (saveSettingsLock)
                        {
                            if (File.Exists(fp))
                            {
                                m_SettingsXML.Load(fp);
                                loaded = true;
                            }
                        }
                    }
					catch (XmlException)
					{
                    }
					catch
					{
                        unreadable = true;
                    }
					// A missing or unparsable file is replaced right away with an empty Settings
					// document; one that could not be read now (locked, say) is not saved over.
					if (!loaded)
					{
						//No fils was loaded. Either does not exist or not valid xml
						XmlDeclaration xmldecl = m_SettingsXML.CreateXmlDeclaration("1.0", "utf-8", string.Empty);
						m_SettingsXML.AppendChild(xmldecl);
						XmlNode root = m_SettingsXML.CreateNode(XmlNodeType.Element, SETTINGSROOT, "");
						m_SettingsXML.AppendChild(root);
						// Calling SaveXml here does not loop, because m_SettingsXML is already
						// assigned and the getter returns it directly.
						if (!unreadable)
							SaveXml();
					}
				}
				return m_SettingsXML;
			}
		}

		private string GetValue(string name)
		{
			try
			{
				// The name is used unescaped in the XPath. A name with XPath syntax makes
				// SelectSingleNode throw, and that throw is caught below as null.
				XmlNode prop = SettingsXML.SelectSingleNode(SETTINGSROOT + "/" + name);
				if (prop != null)
					return string.Format("{0}", prop.InnerText);
			}
			catch { }
			return null;
		}
		private string GetValue(SettingsProperty setting)
		{
			try
			{
				XmlNode prop = SettingsXML.SelectSingleNode(SETTINGSROOT + "/" + setting.Name);
				if (prop != null)
					return prop.InnerText;
			}
			catch { }
			// A stored element wins even when its text is empty. Only a missing element falls back
			// to the default, or to "" when there is none.
			if (setting.DefaultValue != null)
				return setting.DefaultValue.ToString();
			else
			{
				return "";
			}
		}

		private void SetValue(string propName, string propSerValue)
		{
			XmlElement prop;
			try
			{
				prop = (XmlElement)SettingsXML.SelectSingleNode(SETTINGSROOT + "/" + propName);
			}
			catch
			{
				prop = null;
			}
			if (prop != null)
			{
				prop.InnerText = propSerValue;
				return;
			}
			else
			{
				// CreateElement throws for a name that is not a valid XML name, and that exception
				// is not caught here.
				prop = SettingsXML.CreateElement(propName);
				prop.InnerText = propSerValue;
				SettingsXML.SelectSingleNode(SETTINGSROOT).AppendChild(prop);
			}
		}

		private void SetValue(SettingsPropertyValue propVal)
		{
			if (propVal != null)
			{
				this.SetValue(propVal.Name, propVal.SerializedValue == null ? null : propVal.SerializedValue.ToString());
			}
		}
    }
}
