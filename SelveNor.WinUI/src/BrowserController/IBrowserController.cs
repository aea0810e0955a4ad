/*
 * An engine-independent contract for loading pages, reading the title, body and api_key element,
 * and getting or setting the user agent.
 */
using System;
using System.Text;
using System.Threading.Tasks;

namespace SelveNor.BrowserController
{
    public interface IBrowserController : IBrowserControllerBase
    {
        Task<string> GetApiKeyAsync();
        Task<string> GetTitleAsync();

        Task<string> GetHtmlBodyAsync();

        void Navigate(Uri uri);
        void SetHtml(string html);

        Uri Uri { get; }

        StringBuilder GetUserAgent();
        void SetUserAgent(string userAgent);
    }
}
