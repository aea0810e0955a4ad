/*
 * Resolves a culture identifier to a CultureInfo and caches each result per id,
 * case-insensitively, in a static dictionary shared by all instances. A two-letter id is first
 * matched against the installed UI culture and the thread's current culture captured at
 * construction. Otherwise the framework lookup is tried, then an exact name match over all
 * cultures, then the first culture whose name starts with the id and a hyphen.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;

namespace SelveNor
{
    public class CultureInfoMatcher
    {
        static readonly ConcurrentDictionary<String, CultureInfo> cachedImplementations = new ConcurrentDictionary<String, CultureInfo>(StringComparer.OrdinalIgnoreCase);

        IEnumerable<CultureInfo> WellKnownCultures {
            get {
                yield return installedCulture;
                if (!currentCulture.IsNeutralCulture)
                    yield return currentCulture;
            }
        }

        static void ValidateNotNull(string id) {
            if (id == null)
                throw new ArgumentNullException("id");
        }

        readonly CultureInfo currentCulture = Thread.CurrentThread.CurrentCulture;
        readonly CultureInfo installedCulture = CultureInfo.InstalledUICulture;

        public CultureInfo GetCultureInfo(String id) {
            // A null result is cached as well, so a failed id is not looked up again. Because the
            // cache is static, the first instance to resolve an id decides its result for every
            // later instance. A null id throws from the dictionary.
            return cachedImplementations.GetOrAdd(id, GetCultureInfoInner);
        }

        private CultureInfo GetCultureInfoInner(String id) {
            // strings of length 2
            if (id.Length == 2) { // Two Letter Language Code (ISO 639-1)
                // The comparison is ordinal and case-sensitive, so "en" can match here while "EN"
                // can only match through the later steps.
                foreach (var item in WellKnownCultures)
                    if (item.TwoLetterISOLanguageName == id)
                        return item;
            }

            try {
                return CultureInfo.GetCultureInfo(id);
            }
            catch (CultureNotFoundException) {
            }

            // Reached only when the framework lookup throws. An exact ordinal name match is tried
            // first, then a prefix match such as "de" matching a name beginning "de-".
            var allCulture = CultureInfo.GetCultures(CultureTypes.AllCultures);

            // Name Matching
            return allCulture.FirstOrDefault(c => String.Equals(c.Name, id, StringComparison.Ordinal))
                ?? allCulture.FirstOrDefault(c => c.Name.StartsWith(id + '-', StringComparison.OrdinalIgnoreCase));
        }
    }
}
