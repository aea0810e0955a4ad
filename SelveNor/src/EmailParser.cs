using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace SelveNor.Integration
{
    /// <summary>
    /// Reads email addresses from user input: a list separated by comma or semicolon, or the path
    /// of a file holding one address per line.
    /// </summary>
    public class EmailParser
    {
        static readonly Regex emailRegex = new Regex("^(?:" + Utils.EmailRegexPattern + ")$", RegexOptions.CultureInvariant);
        readonly IFileContentDownloader downloader;

        public EmailParser(IFileContentDownloader downloader)
        {
            this.downloader = downloader;
        }

        /// <summary>
        /// Gets the address in the text, for example "a@b.com" from "Ann &lt;a@b.com&gt;", or null
        /// when the text is no valid address.
        /// </summary>
        public string ParseEmail(string value)
        {
            if (string.IsNullOrWhiteSpace(value)) return null;
            var address = value.Trim();
            int start = address.LastIndexOf('<');
            if (start >= 0 && address.EndsWith(">", StringComparison.Ordinal)) address = address.Substring(start + 1, address.Length - start - 2).Trim();
            return emailRegex.IsMatch(address) ? address : null;
        }

        /// <summary>
        /// Splits the text into addresses. Each entry is reduced to its address; an entry without
        /// a valid address is kept as typed so that the recipient check reports it.
        /// </summary>
        public string[] ParseEmails(string value)
        {
            var result = new List<string>();
            if (string.IsNullOrWhiteSpace(value)) return result.ToArray();
            var lines = downloader?.DownloadStringContent(value.Trim()) ?? new[] { value };
            foreach (var line in lines)
            {
                foreach (var item in line.Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    var entry = item.Trim();
                    if (entry.Length == 0) continue;
                    result.Add(ParseEmail(entry) ?? entry);
                }
            }
            return result.ToArray();
        }
    }
}
