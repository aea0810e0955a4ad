using System.Text;

using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Messages = SelveNor.WinUI.Base.Messages;
using WinUiSettings = SelveNor.WinUI.Base.Settings;

namespace SelveNor
{
    #region class HttpsConfigurationServiceWindowsUtils

    /// <summary>
    /// Provides access to the user agent of the Internet Explorer process.
    /// </summary>
    public static class HttpsConfigurationServiceWindowsUtils
    {
        /// <summary>
        /// Gets the user agent for the Internet Explorer process.
        /// </summary>
        /// <returns>The process specific user agent.</returns>
        public static StringBuilder UserAgentIE
        {
            // The value is read from NativeMethods on every access and is not cached here.
            get { return NativeMethods.GetUserAgent(); }
        }

        /// <summary>
        /// Sets the user agent for the current Internet Explorer process.
        /// </summary>
        /// <param name="value">The process specific user agent.</param>
        public static void SetUserAgentIE(string value)
        {
            // The value is passed to NativeMethods unchanged.
            NativeMethods.SetUserAgent(value);
        }
    }
    #endregion
}
