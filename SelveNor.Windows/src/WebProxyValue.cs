/*
 * Builds an IWebProxy from the system.net/defaultProxy section of a .NET configuration file.
 * PickProxyForSettings gets the file path from the shared settings and hands it to
 * PickProxyByPath. That method returns a cached value when it has one. Otherwise it builds the
 * proxy through CreateProxyByConfigPath if the file exists. Any exception is traced and gives a
 * value whose ProxySet is false.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Net;
using System.Net.Configuration;
using System.Reflection;
using System.Globalization;

namespace SelveNor
{
    public struct WebProxyValue
    {
        public IWebProxy ProxyObject { get; set; }

        /// <summary>
        /// False means no proxy was configured, and ProxyObject is then left null.
        /// </summary>
        public Boolean ProxySet { get; set; }
        /// <summary>
        /// Cache keys ignore case, so "C:\p.config" and "c:\P.CONFIG" share one entry.
        /// </summary>
        private static Dictionary<String, WebProxyValue> cachedProxies = new Dictionary<string, WebProxyValue>(StringComparer.OrdinalIgnoreCase);

        static public WebProxyValue Empty { get; } = new WebProxyValue { ProxySet = false };
        /// <summary>
        /// Returns a WebProxyValue based on the proxy configuration file path taken from the shared settings.
        /// If the config file path is empty or cannot be used, returns Empty.
        /// </summary>
        public static WebProxyValue PickProxyForSettings(ISharedSettingsValueProvider sharedSettings)
        {
            string proxyConfigPath = SettingsHelper.GetStringPolicySetting(sharedSettings, "ProxyConfigFilePath");
            try
            {
                if (!String.IsNullOrWhiteSpace(proxyConfigPath))
                {
                    return PickProxyByPath(proxyConfigPath);
                }
            }
            catch (Exception ex)
            {
                Utils.Trace(ex);
            }
            return Empty;
        }

        public static WebProxyValue PickProxyByPath(string proxyConfigFilePath)
        {
            // A cached result with ProxySet false is also returned, so a file that was missing the
            // first time is not checked again.
            if (cachedProxies.ContainsKey(proxyConfigFilePath))
                return cachedProxies[proxyConfigFilePath];
            WebProxyValue ret = new WebProxyValue();
            try
            {
                if (File.Exists(proxyConfigFilePath))
                {
                    ret.ProxyObject = CreateProxyByConfigPath(proxyConfigFilePath);
                    ret.ProxySet = true;
                }
            }
            catch (Exception ex)
            {
                Utils.Trace(ex);
            }
            // The result is cached whether or not it succeeded.
            cachedProxies[proxyConfigFilePath] = ret;
            return ret;
        }

        private static IWebProxy CreateProxyByConfigPath(string proxyConfigFilePath)
        {
            Configuration cfg = ConfigurationManager.OpenMappedExeConfiguration(new ExeConfigurationFileMap() { ExeConfigFilename = proxyConfigFilePath }, ConfigurationUserLevel.None);
            if (cfg == null)
                throw new InvalidOperationException("Cannot open configuration from path " + proxyConfigFilePath);
            DefaultProxySection section = cfg.GetSection("system.net/defaultProxy") as DefaultProxySection;
            if (section == null)
                throw new InvalidOperationException("Cannot open system.net/defaultProxy configuration from path " + proxyConfigFilePath);

            // The public section does not expose a ready proxy. Reflection therefore builds the
            // framework's internal DefaultProxySectionInternal from the section and reads its
            // non-public WebProxy property. If that type or member is not found, the exception
            // that follows is traced by PickProxyByPath.
            Type internalType = section.GetType().Assembly.GetType("System.Net.Configuration.DefaultProxySectionInternal");
            object internalObject = internalType
                .GetConstructor(BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(DefaultProxySection) }, null)
                .Invoke(new object[] { section });
            IWebProxy value = (IWebProxy)internalType.InvokeMember("WebProxy", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.GetProperty, null, internalObject, null, CultureInfo.InvariantCulture);
            return value;
        }
    }
}
