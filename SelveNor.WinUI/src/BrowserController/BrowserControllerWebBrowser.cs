/*
 * Adapts the WinForms WebBrowser control, which uses the Internet Explorer engine, to
 * IBrowserController. The constructor connects the control's Navigating and DocumentCompleted
 * events to the base class's FireBeforeNavigation and FireDocumentLoaded, so subscribers see the
 * same events for any engine. The async getters read the current document on the calling thread
 * and return a task that has already completed. Page content either comes from Navigate or is
 * written in directly by SetHtml. User agent reads and writes go through
 * HttpsConfigurationServiceWindowsUtils, not through the control.
 */
using System;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;

#pragma warning disable 618
namespace SelveNor.BrowserController
{
    public class BrowserControllerWebBrowser : BrowserControllerBase<WebBrowser>, IBrowserController
    {
        public BrowserControllerWebBrowser()
        {
            browser.IsWebBrowserContextMenuEnabled = false;
            // Script errors on loaded pages are not shown to the user as dialogs.
            browser.ScriptErrorsSuppressed = true;
            browser.Navigating += Browser_Navigating;
            browser.DocumentCompleted += Browser_DocumentCompleted;
        }

        private void Browser_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            FireDocumentLoaded();
        }

        private void Browser_Navigating(object sender, WebBrowserNavigatingEventArgs e)
        {
            // The control's own event args go to the base class together with the Url.
            FireBeforeNavigation(e.Url, e);
        }

        public Uri Uri => browser.Url;

        public Task<string> GetApiKeyAsync()
        {
            // Yields null when no document is loaded or no element has the id api_key.
            return Task.FromResult(browser.Document?.GetElementById("api_key")?.InnerText);
        }

        public Task<string> GetTitleAsync()
        {
            string title = null;

            // If reading the Document fails inside ExecuteAndTraceError, title keeps its null
            // value.
            Utils.ExecuteAndTraceError(() => title = browser.Document?.Title);

            return Task.FromResult(title);
        }

        public void Navigate(Uri uri)
        {
            browser.Navigate(uri);
        }

        public void SetHtml(string html)
        {
            if (browser.Document == null)
            {
                // happens on newly initialized IE 11
                browser.DocumentText = html;
            }
            else
            {
                browser.Document.Write(html);
            }
        }

        public Task<string> GetHtmlBodyAsync()
        {
            // Null when there is no document yet or the document has no body.
            return Task.FromResult(browser.Document?.Body?.InnerHtml);
        }

        public StringBuilder GetUserAgent()
        {
            return HttpsConfigurationServiceWindowsUtils.UserAgentIE;
        }
        
        public void SetUserAgent(string userAgent)
        {
            HttpsConfigurationServiceWindowsUtils.SetUserAgentIE(userAgent);
        }
    }
}
