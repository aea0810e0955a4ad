using System.Text.RegularExpressions;

namespace SelveNor
{
    /// <summary>
    /// DTO for <see cref="OutlookHtmlBlockInjector.InjectHtml(string, string, InjectTextPosition, bool)"/>, to reduce clutter in <see cref="OutlookHtmlBlockInjector"/>
    /// </summary>
    [System.Serializable]
    public struct OutlookHtmlSignatureRegexInfo
    {
        public Regex Regex { get; set; }
        public bool DeleteMatch { get; set; }
        public bool LastMatch { get; set; }
        public Regex PreviousMatch { get; set; }
        public Regex[] PrevBlocks { get; set; }

        public static OutlookHtmlSignatureRegexInfo CreateNew(string searchExpression)
        {
            // All expressions match case-insensitively and let '.' span line breaks.
            var f = RegexOptions.IgnoreCase | RegexOptions.Singleline;
            if (searchExpression.Contains("(?#rtl)"))
            {
                // Specifies that the search will be from right to left instead of from left to right. 
                // The starting position of the search will be at the end of the string.
                f = f | RegexOptions.RightToLeft;
            }

            var result = new OutlookHtmlSignatureRegexInfo()
            {
                Regex = new Regex(searchExpression.Replace("'", "['\"]?"), f),
            };

            // Markers are regex comments, so they only set flags and do not affect matching.
            if (searchExpression.Contains("(?#delete)")) { result.DeleteMatch = true; }
            if (searchExpression.Contains("(?#last)")) { result.LastMatch = true; }
            return result;
        }
    }
}
