using System;
using System.ComponentModel;
using System.Text;
using System.Threading.Tasks;
using Microsoft.Web.WebView2.WinForms;
using Newtonsoft.Json;

namespace SelveNor.BrowserController
{
	/// <summary>
	/// Login pages in the Edge WebView2 control. It is initialized only where the WebView2 runtime
	/// is installed; otherwise IsInitialized stays false and the caller falls back to another controller.
	/// </summary>
	public class BrowserControllerWebView2 : BrowserControllerBase<WebView2>, IBrowserController
	{
		private bool initialized;

		public BrowserControllerWebView2()
		{
			browser.NavigationStarting += (s, e) =>
			{
				var cancel = new CancelEventArgs();
				FireBeforeNavigation(new Uri(e.Uri), cancel);
				e.Cancel = cancel.Cancel;
			};
			browser.NavigationCompleted += (s, e) => FireDocumentLoaded();
		}

		public override async Task InitAsync()
		{
			try
			{
				await browser.EnsureCoreWebView2Async(null);
				initialized = true;
			}
			catch (Exception ex)
			{
				Utils.TraceError(ex.ToString());
			}
		}

		public override bool IsInitialized => initialized;

		public Uri Uri => browser.Source;

		public Task<string> GetApiKeyAsync()
		{
			return EvaluateAsync("document.getElementById('api_key') ? document.getElementById('api_key').innerText : null");
		}

		public Task<string> GetTitleAsync()
		{
			return Task.FromResult(browser.CoreWebView2?.DocumentTitle);
		}

		public Task<string> GetHtmlBodyAsync()
		{
			return EvaluateAsync("document.body ? document.body.innerHTML : null");
		}

		public void Navigate(Uri uri)
		{
			browser.Source = uri;
		}

		public void SetHtml(string html)
		{
			browser.NavigateToString(html);
		}

		public StringBuilder GetUserAgent()
		{
			return new StringBuilder(browser.CoreWebView2.Settings.UserAgent);
		}

		public void SetUserAgent(string userAgent)
		{
			browser.CoreWebView2.Settings.UserAgent = userAgent;
		}

		/// <summary>
		/// The script's result comes back as JSON; a string result is unquoted, null stays null.
		/// </summary>
		private async Task<string> EvaluateAsync(string script)
		{
			return JsonConvert.DeserializeObject<string>(await browser.ExecuteScriptAsync(script));
		}
	}
}
