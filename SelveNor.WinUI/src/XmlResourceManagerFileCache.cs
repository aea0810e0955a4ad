/*
 * Keeps an in-memory set of string-keyed values read from one .resx file on disk, and re-reads the
 * file when its last write time changes. GetValue calls Reload(false), which skips any disk check
 * for one minute after each load and otherwise compares the stored UTC write time with the file's
 * current one. Reload() always re-reads. FillResourceSet does the parsing and is also used for
 * streams that have no backing file.
 */
using System;
using System.Collections;
using System.IO;
using System.Resources;
using SelveNor.WinUI.Localization;

namespace SelveNor {
    public class XmlResourceManagerFileCache {
        private readonly FileInfo _resourceFile;
        /// <summary>
        /// Null until the first load, so IsCached returns false before any Reload has run.
        /// </summary>
        private DateTime? lastUpdatedUtc;
        private DateTime cacheValidUntil;
        private readonly CachedResourceSet resourceSet = new CachedResourceSet();

        public XmlResourceManagerFileCache(FileInfo resourceFile) {
            _resourceFile = resourceFile;
        }

        internal CachedResourceSet ResourceSet {
            get {
                return resourceSet;
            }
        }

        public FileInfo ResourceFile {
            get {
                return _resourceFile;
            }
        }

        public bool IsCached() {
            _resourceFile.Refresh();
            return lastUpdatedUtc.HasValue && lastUpdatedUtc.Value == _resourceFile.LastWriteTimeUtc;
        }

        public void Reload() {
            Reload(true);
        }

        private void Reload(bool force) {
            bool reload;
            if (force) {
                _resourceFile.Refresh();
                reload = true;
            } else if (DateTime.Now < cacheValidUntil) {
                reload = false;
            } else {
                reload = !IsCached();
            }
            if (reload) {
                // The same set object is cleared and refilled, so anyone already holding
                // ResourceSet sees the new values.
                resourceSet.Clear();
                using (FileStream stream = _resourceFile.Open(FileMode.Open, FileAccess.Read, FileShare.ReadWrite)) {
                    FillResourceSet(resourceSet, stream, _resourceFile.Directory.FullName);
                }
                lastUpdatedUtc = _resourceFile.LastWriteTimeUtc;
                cacheValidUntil = DateTime.Now.AddMinutes(1d);
            }
        }

        internal static void FillResourceSet(CachedResourceSet resourceSet, Stream readStream, string basePath) {
            try {
                using (ResXResourceReader reader = new ResXResourceReader(readStream)) {
                    if (!string.IsNullOrEmpty(basePath)) {
                        reader.BasePath = basePath;
                    }
                    foreach (DictionaryEntry entry in reader) {
                        string key = entry.Key as string;
                        // The first entry for a key wins, and entries with empty or non-string
                        // keys are skipped.
                        if (!string.IsNullOrEmpty(key) && !resourceSet.Contains(key)) {
                            resourceSet.SetValue(key, entry.Value);
                        }
                    }
                }
            } catch (Exception ex) {
                if (ClassFactory.Instance.SettingsProvider.CurrentSettings.GetBoolPolicySetting("DebugMode").GetValueOrDefault(false)) {
                    FormUtils.ShowEx(ex);
                } else {
                    Utils.Trace(ex);
                }
            }
        }

        public object GetValue(string propertyName) {
            Reload(false);
            return resourceSet.GetValue(propertyName);
        }
    }
}
