using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;

using SelveNor.Settings;

namespace SelveNor
{
    /// <summary>
    /// Injects an HTML snippet at a specific position in an HTML document.
    /// Supports custom placeholder regexes defined in the settings.
    /// </summary>
    public class OutlookHtmlBlockInjector
    {
        private readonly SettingsProviderFile settingsProviderFile;

        public OutlookHtmlBlockInjector(SettingsProviderFile settingsProviderFile)
        {
            this.settingsProviderFile = settingsProviderFile;
        }

        public OutlookHtmlBlockInjector()
        {
            ClassFactory.Create(out settingsProviderFile);
        }

        /// <summary>
        /// Custom regexes locating the signature placeholder; if <see langword="null"/>, the value from
        /// the settings of <see cref="settingsProviderFile"/> is used.
        /// </summary>
        public string[] CaptureSignaturePlaceholderRegexes { get; set; }

        /// <summary>
        /// Whether to skip matching the preceding block; if <see langword="null"/>, the value from
        /// the settings of <see cref="settingsProviderFile"/> is used.
        /// </summary>
        public bool? SkipCaptureSignaturePrevBlock { get; set; }
        
        private bool ResolveSkipSignaturePrevBlock()
        {
            // Order: explicit property, then the policy setting, then false when neither is
            // available.
            return SkipCaptureSignaturePrevBlock ?? settingsProviderFile?.CurrentSettings.GetBoolPolicySetting("SkipCaptureSignaturePrevBlock") ?? false;
        }

        private static OutlookHtmlSignatureRegexInfo GetCachedLastParagraphRegex(string searchExpression)
        {
            var result = GetCachedRegex(searchExpression);
            // A last-paragraph expression only positions; combining it with (?#delete) would make
            // InjectHtml remove text at a position it did not match.
            if (result.DeleteMatch) { throw new InvalidOperationException("Cannot delete match"); }

            // Right-to-left, so the match is the blank paragraph closest before the anchor.
            result.PreviousMatch = GetCachedRegex(@"(?<=<o:p>(\s|&nbsp;)*)</o:p>(?#rtl)").Regex; // assume the last blank paragraph
            return result;
        }

        /// <summary>
        /// Case-insensitive keys, so expressions differing only in case share one compiled entry.
        /// </summary>
        private static readonly ConcurrentDictionary<string, OutlookHtmlSignatureRegexInfo> cachedRegexes = new ConcurrentDictionary<string, OutlookHtmlSignatureRegexInfo>(StringComparer.OrdinalIgnoreCase);
        private static OutlookHtmlSignatureRegexInfo GetCachedRegex(string searchExpression)
        {
            return cachedRegexes.GetOrAdd(searchExpression, OutlookHtmlSignatureRegexInfo.CreateNew);
        }

        /// <summary>
        /// Positions after the last paragraph before the given bookmark.
        /// </summary>
        private static OutlookHtmlSignatureRegexInfo GetRegexLastParagraphBeforeBookmark(string bookmarkName)
        {
            // The bookmark name is placed in the pattern unescaped.
            return GetCachedLastParagraphRegex($@"<a\s+name\s*=\s*'{bookmarkName}");
        }

        /// <summary>
        /// Returns the regexes used to find the injection position, in order of preference.
        /// </summary>
        /// <param name="injectPosition">Where the new text should be placed (<see cref="InjectTextPosition.SignatureOrReply"/> will replace any existing MsoNormal with the default)</param>
        /// <param name="markerOnlyMode"><see langword="true"/> to scan only for custom marker; <see langword="false"/> using and replacing builtin markers as well</param>
        public IEnumerable<OutlookHtmlSignatureRegexInfo> GetCaptureSignatureRegexes(InjectTextPosition injectPosition, bool markerOnlyMode)
        {
            // configured custom regexes take precedence over the builtin ones
            var customRegexes = CaptureSignaturePlaceholderRegexes ?? settingsProviderFile?.CurrentSettings?.GetStringArrayPolicySetting("CaptureSignaturePlaceholderRegexes");
            if (customRegexes != null)
            {
                // Custom expressions come first and are tried in their configured order.
                foreach (var searchExpression in customRegexes) { yield return GetCachedRegex(searchExpression); }
            }

            if (injectPosition == InjectTextPosition.PreSignature)
            {
                yield return GetRegexLastParagraphBeforeBookmark("_MailAutoSig");
            }

            // apply this "default mode" only if we are not looking for exact the marker
            if (injectPosition == InjectTextPosition.SignatureOrReply || (markerOnlyMode == false && injectPosition == InjectTextPosition.PreSignature)) 
            {
                yield return GetRegexLastParagraphBeforeBookmark("_MailOriginal");

                // catch some modifications in a default Outlook template done by users
                var usePrevBlocks = ResolveSkipSignaturePrevBlock() ? null : new Regex[]
                {
                    GetCachedRegex(@"<p.*?</p>\s*<p\s[^/]+<o:p>(\s|&nbsp;)*</o:p>(?#rtl)").Regex,
                    GetCachedRegex(@"<div.*?</div>\s*<p\s[^/]+<o:p>(\s|&nbsp;)*</o:p>(?#rtl)").Regex,
                }; 

                // apply to matchers below if not configured not to apply them (SkipCaptureSignaturePrevBlock == true)
                Func<OutlookHtmlSignatureRegexInfo, OutlookHtmlSignatureRegexInfo> withPrevBlocks = (r) =>
                {
                    // Mutates a copy; the struct in the cache keeps its own PrevBlocks.
                    r.PrevBlocks = usePrevBlocks; 
                    return r;
                };

                 // if the horizontal onset is still there of the mail we are replying ...
                    yield return withPrevBlocks(GetCachedLastParagraphRegex(@"<div[^>]+style\s*=\s*'border:none;\s*border-top:solid"));

                // position within the span of the _MailAutoSig bookmark, using its last occurrence
                yield return GetCachedRegex(@"<span\s*style\s*=\s*'mso-bookmark:_MailAutoSig.*?<o:p>(?#last)");

                // position before the client signature bookmark - executed only for injectPosition == InjectTextPosition.SignatureOrReply
                if (injectPosition == InjectTextPosition.SignatureOrReply)
                {
                    // will get the empty paragraph before the exact insert position of _MailAutoSig bookmark
                    yield return GetRegexLastParagraphBeforeBookmark("_MailAutoSig");
                }

                // blank paragraphs
                yield return withPrevBlocks(GetCachedRegex(@"<o:p>(\s|&nbsp;)*</o:p>(?#rtl)"));
            }
        }

        /// <summary>
        /// Finds the first position where a signature can be injected in the given HTML string.
        /// </summary>
        /// <param name="strHtml">An HTML document.</param>
        /// <param name="newHtmlBlock">A new HTML block to insert.</param>
        /// <param name="injectPosition">where the new text should be placed (<see cref="InjectTextPosition.SignatureOrReply"/> will replace any existing MsoNormal with the default)</param>
        /// <param name="markerOnlyMode"><see langword="true"/> to scan only for custom marker; <see langword="false"/> using and replacing builtin markers as well</param>
        /// <returns>HTML with the new block inserted at the matched position, or <see langword="null"/> if no position was found.</returns>
        public string InjectHtml(string strHtml, string newHtmlBlock, InjectTextPosition injectPosition, bool markerOnlyMode)
        {
            // pos stays -1 unless a regex or a fallback position is found; only pos > 0 leads to
            // an insert.
            int pos = -1;
            int removeLen = 0;
            var wrapNewSignature = true;
            string prefix = null;
            string postfix = null;
            var addedBreaks = false;

            var matched = false;

            foreach (var searchRegex in GetCaptureSignatureRegexes(injectPosition, markerOnlyMode))
            {
                Match m;
                if(searchRegex.LastMatch)
                {
                    // (?#last) expressions use the final match in the document rather than the
                    // first.
                    m = searchRegex.Regex.Matches(strHtml) is MatchCollection mx && mx.Count > 0 ? mx[mx.Count - 1] : null;
                }
                else
                {
                    m = searchRegex.Regex.Match(strHtml);
                }

                if (m != null && m.Success)
                {
                    var usedPreviousMatch = false;

                    if (searchRegex.PreviousMatch != null)
                    {
                        usedPreviousMatch = true;
                        // Searches only the text before the anchor, so an insertion never lands
                        // after it.
                        m = searchRegex.PreviousMatch.Match(strHtml, 0, m.Index);
                    }

                    if (m.Success && searchRegex.PrevBlocks != null)
                    {
                        // prefer a preceding block that ends exactly where the match ends
                        foreach (var searchPrev in searchRegex.PrevBlocks)
                        {
                            var mPrev = searchPrev.Match(strHtml, 0, m.Index + m.Length);
                            // A preceding block counts only if it ends exactly where the match
                            // ends, moving the insertion to the start of that block.
                            if (mPrev.Success && mPrev.Index + mPrev.Length == m.Index + m.Length)
                            {
                                m = mPrev;
                                break;
                            }
                        }
                    }

                    // A failed secondary search ends the scan rather than trying later regexes.
                    if (!m.Success) { break; }

                    pos = m.Index;
                    matched = true;
                    wrapNewSignature = false;
                    if (!usedPreviousMatch && searchRegex.DeleteMatch) 
                    { 
                        removeLen = m.Length; // deleting also unavailable if searchRegex is PreviousMatch 
                    }

                    // The first regex that yields a position wins.
                    break;
                }
            }

            if (!matched)
            {
                // In marker-only mode a missing marker leaves the document untouched.
                if (markerOnlyMode) { return null; } // Restore() mode ... do not miss with the rest of the HTML document!
                else if (injectPosition == InjectTextPosition.SignatureOrReply || injectPosition == InjectTextPosition.PreSignature)
                {
                    // Signature positions with no match fall back to the reply-header or
                    // end-of-body placement below.
                    injectPosition = InjectTextPosition.Default;
                }
            }

            const string searchExpressionFromSent = ">From:</span>";
            if (injectPosition == InjectTextPosition.TemporaryOnTop)
            {
                // Inserts just after the opening BODY tag's closing '>'.
                pos = strHtml.IndexOf("<BODY", StringComparison.OrdinalIgnoreCase);
                if (pos > 0)
                {
                    pos = strHtml.IndexOf('>', pos + 1);
                    if (pos > 0) { pos += 1; }
                }
            }
            else if (!matched && injectPosition == InjectTextPosition.Default)
            {
                pos = strHtml.IndexOf(searchExpressionFromSent, StringComparison.OrdinalIgnoreCase);
                // part of the reply header <span style=... >From:</span>, hence insert at the </o:p> PRIOR to this expression
                if (pos > 0)
                {
                    // Searches backwards from the From: header for the nearest closing paragraph
                    // marker.
                    pos = strHtml.LastIndexOf("</o:p>", pos, pos, StringComparison.OrdinalIgnoreCase);
                    if (pos > 0) { addedBreaks = true; }
                }
                // Without a reply header the block goes right before </BODY>.
                if (pos <= 0) { pos = strHtml.IndexOf("</BODY>", StringComparison.OrdinalIgnoreCase); }
            }

            if(addedBreaks)
            { 
                // Insertion in the reply header gets line breaks instead of a paragraph wrapper.
                prefix = "<BR>";
                postfix = "<BR>";
                wrapNewSignature = false;
            }

            if (pos > 0)
            {
                var strNewSig = newHtmlBlock;

                if (string.IsNullOrEmpty(prefix)) { prefix = null; } else { strNewSig = prefix + strNewSig; }
                if (string.IsNullOrEmpty(postfix)) { postfix = null; } else { strNewSig = strNewSig + postfix; }
                
                // wrap the new block in an Outlook normal paragraph
                if (wrapNewSignature) { strNewSig = string.Format(CultureInfo.InvariantCulture, "<p class=MsoNormal>{0}</p>", strNewSig); }

                // note the length of data affected is nil yet if regex was just PreviousMatch
                return (removeLen > 0 ? strHtml.Remove(pos, removeLen) : strHtml).Insert(pos, strNewSig);
            }

            // search expression not found
            return null;
        }
    }
}
