/*
 * Supplies localizations per type from .resx files in a shared folder derived from the type's
 * namespace, by registering FindLocalization with the localization factory. Files are named after
 * the type, optionally with a culture suffix, and a parallel set named with "Companion" appended
 * is loaded too. Each file is parsed once into a CachedResourceSet, the sets for one type are
 * grouped by suffix in CachedResourceSets, and for a culture the sets of that culture and its
 * parents are merged. The per-type and per-file dictionaries are bypassed when the
 * NoXmlResourceManagerLocalizationCache policy is on.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using SelveNor.Settings;
using SelveNor.WinUI.Localization;

namespace SelveNor {
    public class XmlResourceManagerLocalizationLoader {
        private readonly SettingsProviderFile _fileSystemSettings;
        /// <summary>
        /// Null until NoCache is first read; the policy is then read once and kept for the life of
        /// the loader.
        /// </summary>
        private bool? noCache;
        private CultureInfo _overrideCulture;
        private readonly Dictionary<Type, CachedResourceSets> cachedLocalizations = new Dictionary<Type, CachedResourceSets>();
        /// <summary>
        /// Keyed by folder full name, a colon and the file name.
        /// </summary>
        private readonly Dictionary<string, CachedResourceSet> loadedResourceSets = new Dictionary<string, CachedResourceSet>();

        public XmlResourceManagerLocalizationLoader(SettingsProviderFile fileSystemSettings, ILocalizationFactory localizationFactory) {
            _fileSystemSettings = fileSystemSettings;
            localizationFactory.RegisterLocalizationFactory(new Converter<Type, ILocalization>(FindLocalization), false);
        }

        private CachedResourceSets GetCultureAwareResourceSet(Type resourceType) {
            Type key = resourceType;
            if (cachedLocalizations.ContainsKey(key)) {
                return cachedLocalizations[key];
            }
            CachedResourceSets resourceSets = CreateCultureAwareResourceSets(resourceType);
            // A null result for a missing folder is stored too, so that folder is not probed again
            // for the same type.
            if (!NoCache) {
                cachedLocalizations[key] = resourceSets;
            }
            return resourceSets;
        }

        private bool NoCache {
            get {
                if (!noCache.HasValue) {
                    noCache = _fileSystemSettings.CurrentSettings.GetBoolPolicySetting("NoXmlResourceManagerLocalizationCache").GetValueOrDefault(false);
                }
                return noCache.Value;
            }
        }

        public ILocalization FindLocalization(Type resourceType) {
            CachedResourceSets resourceSets = GetCultureAwareResourceSet(resourceType);
            if (resourceSets == null) {
                return null;
            }
            // The set is merged for the culture at this call, and that same culture is recorded on
            // the result.
            return new LocalizationByResourceSet(resourceSets.CreateForCulture(Culture), WinFormPropertyController.Instance) { ResourceSetCulture = Culture };
        }

        public CultureInfo Culture {
            get {
                return _overrideCulture ?? Thread.CurrentThread.CurrentUICulture;
            }
            set {
                _overrideCulture = value;
            }
        }

        private CachedResourceSet GetResourceSetByFilePath(ISharedFolder folder, string fileName) {
            string key = folder.FullName + ":" + fileName;
            if (loadedResourceSets.ContainsKey(key)) {
                return loadedResourceSets[key];
            }
            CachedResourceSet resourceSet = null;
            string localPath = folder.GetLocalPath(fileName);
            FileInfo localFile = string.IsNullOrEmpty(localPath) ? null : new FileInfo(localPath);
            // A file with a local path is read through XmlResourceManagerFileCache; only its
            // filled set is kept, not the cache object.
            if (localFile != null && localFile.Exists) {
                XmlResourceManagerFileCache fileCache = new XmlResourceManagerFileCache(localFile);
                fileCache.Reload();
                resourceSet = fileCache.ResourceSet;
            } else {
                // Without a local file, the folder's stream is parsed with no base path for file
                // references; a null stream leaves the result null.
                using (Stream stream = folder.Open(fileName)) {
                    if (stream != null) {
                        resourceSet = new CachedResourceSet();
                        XmlResourceManagerFileCache.FillResourceSet(resourceSet, stream, null);
                    }
                }
            }
            // A null set is stored as well, and the key check above keeps Add from hitting a
            // duplicate.
            if (!NoCache) {
                loadedResourceSets.Add(key, resourceSet);
            }
            return resourceSet;
        }

        private CachedResourceSets CreateCultureAwareResourceSets(Type resourceType) {
            BasePathInfo basePathInfo = GetBasePathToResourceFile(resourceType);
            if (basePathInfo.Exists) {
                string baseFileName = basePathInfo.BaseFileName;
                CachedResourceSets resourceSets = new CachedResourceSets();
                LoadResource(resourceSets, basePathInfo.Folder, baseFileName);
                // Companion files go into the same suffix slots, so a Companion file replaces the
                // base file's set for any suffix both have.
                LoadResource(resourceSets, basePathInfo.Folder, baseFileName + "Companion");
                return resourceSets;
            }
            return null;
        }

        private void LoadResource(CachedResourceSets resourceSets, ISharedFolder baseInfoFolder, string resxFileName) {
            // For "Form1" and a file "Form1.de-DE.resx", the name without extension is
            // "Form1.de-DE" and Substring(6) gives "de-DE".
            int suffixStart = resxFileName.Length + 1;
            string baseFile = baseInfoFolder.EnumerateFiles(resxFileName, "resx").FirstOrDefault();
            if (baseFile != null) {
                // The suffix-less file is stored under the empty suffix, which matches what
                // GetCultureFileNameSuffixes yields for the invariant culture.
                resourceSets.Add("", GetResourceSetByFilePath(baseInfoFolder, baseFile));
            }
            foreach (string cultureFile in baseInfoFolder.EnumerateFilesWithSubExtensions(resxFileName, "resx")) {
                string nameWithoutExtension = Path.GetFileNameWithoutExtension(cultureFile);
                resourceSets.Add(nameWithoutExtension.Substring(suffixStart), GetResourceSetByFilePath(baseInfoFolder, cultureFile));
            }
        }

        private BasePathInfo GetBasePathToResourceFile(Type resourceType) {
            return new BasePathInfo {
                Folder = _fileSystemSettings.SharedDataProvider.GetFolder(FileLocalizationLoader.GetResourcePathByType(resourceType, ResourcePathByTypeFolderName.NamespaceOnly)),
                BaseFileName = resourceType.Name
            };
        }

        /// <summary>
        /// Finds each culture's file directly in the folder instead of using the preloaded
        /// CachedResourceSets, and its result is not cached.
        /// </summary>
        private ILocalization CreateStaticLocalization(Type resourceType) {
            BasePathInfo basePathInfo = GetBasePathToResourceFile(resourceType);
            if (basePathInfo.Exists) {
                List<CachedResourceSet> found = new List<CachedResourceSet>();
                foreach (string suffix in GetCultureFileNameSuffixes(Culture)) {
                    string fileName = basePathInfo.BaseFileName;
                    if (!string.IsNullOrEmpty(suffix)) {
                        fileName = fileName + "." + suffix;
                    }
                    string file = basePathInfo.Folder.EnumerateFiles(fileName, "resx").FirstOrDefault();
                    if (file != null) {
                        CachedResourceSet resourceSet = GetResourceSetByFilePath(basePathInfo.Folder, file);
                        if (resourceSet != null) {
                            found.Add(resourceSet);
                        }
                    }
                }
                if (found.Count > 0) {
                    CachedResourceSet combined = new CachedResourceSet();
                    // Sets are listed most specific first, so importing in reverse applies the
                    // invariant set first and the exact culture last.
                    for (int i = found.Count - 1; i >= 0; i--) {
                        combined.Import(found[i]);
                    }
                    if (!combined.IsEmpty) {
                        return new LocalizationByResourceSet(combined, WinFormPropertyController.Instance);
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// For de-DE this yields "de-DE", then "de", then "" for the invariant culture.
        /// </summary>
        private static IEnumerable<string> GetCultureFileNameSuffixes(CultureInfo cultureInfo) {
            CultureInfo culture = cultureInfo;
            HashSet<string> namesChecked = new HashSet<string>(StringComparer.InvariantCultureIgnoreCase);
            while (culture != null) {
                string suffix;
                if (culture != CultureInfo.InvariantCulture) {
                    suffix = culture.Name.Replace('/', '_');
                } else {
                    suffix = "";
                }
                // Stops if a suffix comes round again, compared without regard to case.
                if (!namesChecked.Add(suffix)) {
                    break;
                }
                yield return suffix;
                CultureInfo parent = culture.Parent;
                // The invariant culture is its own parent, so this ends the walk after it.
                culture = parent == culture ? null : parent;
            }
        }

        private struct BasePathInfo {
            public ISharedFolder Folder { get; set; }

            public string BaseFileName { get; set; }

            public bool Exists {
                get {
                    return Folder != null && Folder.Exists;
                }
            }
        }

        private class CachedResourceSets {
            private readonly Dictionary<string, CachedResourceSet> resourceSets = new Dictionary<string, CachedResourceSet>();
            private readonly Dictionary<CultureInfo, CachedResourceSet> combinedResourceSets = new Dictionary<CultureInfo, CachedResourceSet>();

            public void Add(string cultureSuffix, CachedResourceSet resourceSet) {
                resourceSets[cultureSuffix] = resourceSet;
            }

            public CachedResourceSet CreateForCulture(CultureInfo cultureInfo) {
                // Checked first, so a merged set found here is returned without rebuilding.
                if (combinedResourceSets.ContainsKey(cultureInfo)) {
                    return combinedResourceSets[cultureInfo];
                }
                List<CachedResourceSet> found = new List<CachedResourceSet>();
                foreach (string suffix in GetCultureFileNameSuffixes(cultureInfo)) {
                    if (resourceSets.ContainsKey(suffix)) {
                        found.Add(resourceSets[suffix]);
                    }
                }
                if (found.Count > 0) {
                    CachedResourceSet combined = new CachedResourceSet();
                    for (int i = found.Count - 1; i >= 0; i--) {
                        combined.Import(found[i]);
                    }
                    if (!combined.IsEmpty) {
                        return combined;
                    }
                }
                // Null when no suffix for the culture or its parents has a set, or when the merged
                // set is empty.
                return null;
            }

            /// <summary>
            /// Uses the thread's UI culture directly, not the loader's override culture.
            /// </summary>
            public CachedResourceSet ResourceForCurrentCulture() {
                return CreateForCulture(Thread.CurrentThread.CurrentUICulture);
            }
        }
    }
}
